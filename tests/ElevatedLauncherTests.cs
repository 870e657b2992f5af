/*
 * Checks that the ElevatedLauncher entry point opens the installer package in the working folder,
 * by waiting for the package's line in install.log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

public class ElevatedLauncherTests {

	[Fact]
	public void InstallerPackageInTheWorkingFolderIsOpened(){
		string oldFolder = Environment.CurrentDirectory;
		string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapPointWebServiceSDK.msi"), Path.Combine(folder, "MapPointWebServiceSDK.msi"));
		Environment.CurrentDirectory = folder;
		try{
			Assembly.Load("ElevatedLauncher").EntryPoint.Invoke(null, new object[] {new string[0]});
		}
		finally{
			// The working folder is restored before the polling starts, which works because the
			// log path is absolute.
			Environment.CurrentDirectory = oldFolder;
		}
		// The launcher does not wait for the package, so its line is awaited here.
		string log = Path.Combine(folder, "install.log");
		string expected = "Installing " + Path.Combine(folder, "MapPointWebServiceSDK.msi");
		// Polls up to 100 times, 100 ms apart, so it waits about 10 seconds at most.
		for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains(expected)); i++){
			Thread.Sleep(100);
		}
		Assert.Contains(expected, File.ReadAllText(log));
		Directory.Delete(folder, true);
	}
}
