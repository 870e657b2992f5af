using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>
/// Uploads against the stand-in of the customer data web service, started in this process on a
/// free loopback port with the account alice/secret. Each test works in a new temporary folder
/// that holds data.txt, 2500 bytes long.
/// </summary>
public class UploadTests : IDisposable {

	static UploadTests(){
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Thread service = new Thread(delegate() {
			Assembly.Load("CustomerDataServiceStub").EntryPoint.Invoke(null, new object[] {new string[] {port.ToString(), "alice", "secret"}});
		});
		service.IsBackground = true;
		service.Start();
		for (int i = 0; i < 100; i++){
			try{
				new TcpClient("127.0.0.1", port).Close();
				break;
			}
			catch(SocketException){
				Thread.Sleep(100);
			}
		}
		Environment.SetEnvironmentVariable("CUSTOMERDATASERVICE_URL", "http://127.0.0.1:" + port + "/");
	}

	string oldFolder = Environment.CurrentDirectory;
	byte[] data = new byte[2500];

	public UploadTests(){
		Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		new Random().NextBytes(data);
		File.WriteAllBytes("data.txt", data);
	}

	public void Dispose(){
		string folder = Environment.CurrentDirectory;
		Environment.CurrentDirectory = oldFolder;
		Directory.Delete(folder, true);
	}

	[Fact]
	public void FileIsUploadedInChunksAndTheJobCompletes(){
		string output, error;
		// Another program holds data.txt open for reading only, and lets others read it too.
		using (new FileStream("data.txt", FileMode.Open, FileAccess.Read, FileShare.Read)){
			Assert.Equal(0, DataUploadTests.Run(new string[] {"/u", "alice", "/p", "secret", "/f", "data.txt", "/c", "1000", "/x", "Stores", "/t", "Shop", "/e", "staging", "/m", "street", "/a", "/w", "/v"}, out output, out error));
		}
		Assert.Contains("JobID = \"", output);
		Assert.Contains("Uploaded 1000 out of 2500 bytes", output);
		Assert.Contains("Uploaded 2500 out of 2500 bytes", output);
		Assert.Contains("Final JobState is \"Completed\"\n", output);
		Assert.Contains("Upload job has succeeded", output);
		// The stand-in's own line for StartUpload, and its copy of the data.
		Assert.Contains("DataSourceName=Stores EntityTypeName=Shop Environment=Staging MaximumGeocodingLevel=Street RejectAmbiguousGeocodes=true", output);
		Assert.Equal(data, File.ReadAllBytes("Staging/Stores.Shop"));
	}

	[Fact]
	public void WithoutVerboseNoJobIDOrProgressIsPrinted(){
		string output, error;
		Assert.Equal(0, DataUploadTests.Run(new string[] {"/u", "alice", "/p", "secret", "/f", "data.txt", "/c", "1000", "/x", "Stores", "/t", "Shop"}, out output, out error));
		Assert.DoesNotContain("JobID", output);
		Assert.DoesNotContain("Uploaded", output);
		Assert.Contains("Upload job has succeeded", output);
	}

	[Fact]
	public void WrongPasswordOrMissingFileFailsTheJob(){
		string output, error;
		Assert.Equal(1, DataUploadTests.Run(new string[] {"/u", "alice", "/p", "wrong", "/f", "data.txt", "/x", "Stores", "/t", "Shop"}, out output, out error));
		Assert.Contains("Upload job has failed", output);
		Assert.Equal(1, DataUploadTests.Run(new string[] {"/u", "alice", "/p", "secret", "/f", "nothere.txt", "/x", "Stores", "/t", "Shop"}, out output, out error));
		Assert.Contains("nothere.txt", error);
	}
}
