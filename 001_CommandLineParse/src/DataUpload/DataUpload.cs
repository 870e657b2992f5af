/*
 * Command-line client that uploads a data file to a customer data web service in chunks. Main
 * prints a header, turns the arguments into options through CommandLineParser and applies each to
 * fields and to the upload specification. Then, unless help was shown, UploadFile starts a job,
 * sends the file chunk by chunk, finishes the job and can poll its state until it settles. Any
 * exception ends the run with its message and exit code 1.
 */
namespace DataUpload {

using System;
using System.IO;
using System.Web.Services.Protocols;
using System.Threading;

using DataUploadCS.CustomerDataService;
using CommandLineParse;

internal class DataUpload {

	private String filePathToUpload;
	/// <summary>
	/// Bytes read per UploadData call; with the default, a 2,500,000-byte file is read as
	/// 1,000,000, 1,000,000 and 500,000 bytes.
	/// </summary>
	private int chunkSize = 1000000;
	/// <summary>
	/// Pause between job state polls, multiplied by 1000 for Thread.Sleep's milliseconds.
	/// </summary>
	private static int waitIntervalSeconds = 60;

	/// <summary>
	/// Passed to StartUpload; filled by the datasource, entitytype, environment, geocodelevel and
	/// rejectambiguousgeocodes options.
	/// </summary>
	private UploadSpecification specification = new UploadSpecification();

	private String userName;
	private String password;

	private TextWriter myStandardOut;
	private TextWriter myStandardError;
	/// <summary>
	/// Once true, Main skips the upload even when every other option was valid.
	/// </summary>
	private bool helpmode = false;
	private bool verboseLogging;
	private bool waitForJobCompletion;

	/// <summary>
	/// Raised for a bad environment or geocoding level and for an unexpected final job state; Main
	/// reports it like any other exception.
	/// </summary>
	private class UploadClientException : ApplicationException {
		public UploadClientException(string message) : base(message) {}
	}

	/// <summary>
	/// Returns 0 on success or when help was printed, and 1 when parsing, uploading or waiting
	/// throws, with the message on standard error and the failure line on standard output.
	/// </summary>
	[STAThread]
	static int Main(string[] args){
		DataUpload du = new DataUpload();
		try{
			du.PrintHeader();
			du.ParseArgs(args);
			if (!du.helpmode){
				du.UploadFile();
				du.myStandardOut.WriteLine("Upload job has succeeded");
			}
		}
		catch(Exception e){
			du.myStandardError.WriteLine(e.Message);
			du.myStandardOut.WriteLine("Upload job has failed");
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// The geocoding level starts at City and is replaced only by /geocodelevel.
	/// </summary>
	public DataUpload(){
		myStandardOut = Console.Out;
		myStandardError = Console.Error;
		verboseLogging = false;
		specification.MaximumGeocodingLevel = GeocodingLevel.City;
	}

	/// <summary>
	/// Depends on ParseArgs having set the file path, credentials and specification; a missing file
	/// throws on open before any service call.
	/// </summary>
	private void UploadFile() {
        FileStream inFile;
        long totalBytes;
        long bytesUploaded;
        BinaryReader myBinaryReader;
        String jobID;

		inFile = new FileStream(filePathToUpload, FileMode.Open, FileAccess.Read);
		try{
			myBinaryReader = new BinaryReader(inFile);
	        totalBytes = inFile.Length;
	        bytesUploaded = 0;

	        CustomerDataService cds = new CustomerDataService();
			cds.Url = "https://mappoint-cds.live.com/customerdata-30/customerdataservice.asmx";
			// When this environment variable is set, its value replaces the default service
			// address.
			if (Environment.GetEnvironmentVariable("CUSTOMERDATASERVICE_URL") != null){
				cds.Url = Environment.GetEnvironmentVariable("CUSTOMERDATASERVICE_URL");
			}
	        cds.PreAuthenticate = true;
	        cds.Credentials = new System.Net.NetworkCredential(userName, password);
         
			// The returned job ID ties together every later UploadData, FinishUpload and
			// GetJobState call.
			jobID = cds.StartUpload(specification);
			if (verboseLogging){
				myStandardOut.WriteLine("JobID = \"" + jobID + "\"");
			}

	        // we must continue uploading the file while there are more bytes to upload
	        while (bytesUploaded < totalBytes) {
	            Byte[] fileBytes = myBinaryReader.ReadBytes(chunkSize);
	            // The service returns the total offset it has received, which becomes the next
	            // call's offset and the loop test; an empty file skips the loop, so FinishUpload
	            // reports 0 bytes.
	            bytesUploaded = cds.UploadData(jobID, fileBytes, bytesUploaded);
				if (verboseLogging){
					myStandardOut.WriteLine("Uploaded " + bytesUploaded + " out of " + totalBytes + " bytes");
				}
	        }

	        // notify the service that the upload has been completed
	        cds.FinishUpload(jobID, totalBytes); // Notify the service

			// Optionally, wait for the job to complete
			if (waitForJobCompletion){
			    // Polling continues while the state is Pending or InProcess; any other state ends
			    // the wait.
			    JobState state = cds.GetJobState(jobID);
				while (IsWaitingState(state)){
					if (verboseLogging){
						myStandardOut.WriteLine("Waiting: JobState is \"" + state + "\"");
					}
					Thread.Sleep(waitIntervalSeconds * 1000);
					state = cds.GetJobState(jobID);
				}
				// These shouldn't happen
				if (state == JobState.Loading)
				{
					// Loading at this point ends the run with exit code 1, while any other settled
					// state is printed and counts as success.
					throw new UploadClientException("JobState is \"Loading\" after FinishUpload() has been called");
				}
				myStandardOut.WriteLine("Final JobState is \"" + state + "\"");		
			}
		}
		finally{
			// Closes the file whether the upload succeeds or a service call throws.
			inFile.Close();
		}
    }

	/// <summary>
	/// Pending and InProcess are the only states that keep the wait loop polling.
	/// </summary>
	private bool IsWaitingState(JobState state){
		switch(state){
			case JobState.Pending:
			case JobState.InProcess:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// With no arguments, help is printed, so Main skips the upload; otherwise options apply in
	/// order, so a repeated option keeps its last value.
	/// </summary>
	private void ParseArgs(String[] args){
		CommandLineOption[] options;
		options = CommandLineParser.SplitCommandLine(args);
		if (options.Length <= 0){
			PrintHelp();
		}
		else{
			for (int i=0; i < options.Length; i++){
				processOption(options[i]);
			}
		}
	}

	/// <summary>
	/// Names match case-insensitively, each in a long and a one-letter form. Flags ignore any
	/// values given, while every other option needs exactly one value or GetSingleStringValue
	/// throws. An unknown name prints help, yet later options are still processed.
	/// </summary>
	private void processOption(CommandLineOption option){
		switch (option.OptionString.ToLower()){
			// Flags
			case "waitforjobcompletion":
			case "w":
				waitForJobCompletion = true;
				break;
			case "verbose":
			case "v":
				verboseLogging = true;
				break;
			// Others
			case "username":
			case "u":
				userName = option.GetSingleStringValue();
				break;
			case "password":
			case "p":
				password = option.GetSingleStringValue();
				break;
			case "filepath":
			case "f":
				filePathToUpload = option.GetSingleStringValue();
				break;
			case "chunksize":
			case "c":
				// Int32.Parse throws on non-numeric text, which Main reports as a failed run.
				chunkSize = Int32.Parse(option.GetSingleStringValue());
				break;
			case "datasource":
			case "x":
				specification.DataSourceName = option.GetSingleStringValue();
				break;
			case "entitytype":
			case "t":
				specification.EntityTypeName = option.GetSingleStringValue();
				break;
			case "environment":
			case "e":
				SetUploadEnvironment(option.GetSingleStringValue());
				break;
			case "geocodelevel":
			case "m":
				SetMaximumGeocodingLevel(option.GetSingleStringValue());
				break;
			case "rejectambiguousgeocodes":
			case "a":
				specification.RejectAmbiguousGeocodes = true;
				break;
			case "help":
			case "?":
				PrintHelp();
				break;
			default:
				Console.WriteLine("Invalid option - " + option.OptionString + " - \r\n\r\n");
				PrintHelp();
				break;
		}
	}

	public void PrintHeader(){
		Console.WriteLine("\nMapPoint Data Upload Service Client, Copyright (C) Microsoft Corporation 1998-2004. All rights reserved.\n");
	}

	private void PrintHelp() {
		// Because this flag is set here, help caused by empty arguments or an unknown option also
		// stops the upload.
		helpmode = true;
		Console.WriteLine("DataUploadCS.exe - ");
		Console.WriteLine("\tUtility to upload the points of interest data to the MapPoint Servers.");
		Console.WriteLine("\nUsage: \n\tDataUploadCS.exe <options> <flags>");
		Console.WriteLine("\n - OPTIONS - \n");
		Console.WriteLine("/userName <username>");
		Console.WriteLine("\tYour account user name for Customer Services Web site (https://mappoint-css.partners.extranet.microsoft.com/cscv3/).");
		Console.WriteLine("/password <password>");
		Console.WriteLine("\tYour account password for Customer Services Web site (https://mappoint-css.partners.extranet.microsoft.com/cscv3/).");
		Console.WriteLine("/chunksize <size in bytes>");
		Console.WriteLine("\tSize of data you would like to upload at a time.");
		Console.WriteLine("/datasource <your data source name>");
		Console.WriteLine("\tYour points of interest data source name to which you are uploading the data.");
		Console.WriteLine("/entitytype <your entity type name>");
		Console.WriteLine("\tYour entity type name.");
		Console.WriteLine("/environment <service or staging>");
		Console.WriteLine("\tIndicates if you want to upload the data in service (production) environment or staging environment.");
		Console.WriteLine("/geocodelevel <your maximum geo-coding level>");
		Console.WriteLine("\tIndicate if the maximum level of geocoding. The valid options are: street, postalcode, city, subdivision, countryregion.");
		Console.WriteLine("/filepath <your data file to upload>");
		Console.WriteLine("\tValid file path of your points of interest data.");
		Console.WriteLine("\n - FLAGS - \n");
		Console.WriteLine("/RejectAmbiguousGeocodes ");
		Console.WriteLine("\tRejects any ambiguous geocodes during the upload process.");
		Console.WriteLine("/WaitForJobCompletion");
		Console.WriteLine("\tThis utility waits for your upload job to complete and reports the status.");
		Console.WriteLine("/Verbose");
		Console.WriteLine("\tWrites the status on the console while checking the status of the upload job.");
	}

	/// <summary>
	/// Matched case-insensitively; any value other than staging or service throws before the upload
	/// starts.
	/// </summary>
	private void SetUploadEnvironment(String uploadEnvironmentString) {
		switch (uploadEnvironmentString.ToLower()){
			case "staging":
				specification.Environment = LocationDataEnvironment.Staging;
				break;
			case "service":
				specification.Environment = LocationDataEnvironment.Service;
				break;
			default:
				throw new UploadClientException("Bad Environment option: \"" + uploadEnvironmentString + "\" : must be \"Staging\" or \"Service\"");
		}
	}

	/// <summary>
	/// Maps the five level names case-insensitively onto GeocodingLevel; any other text throws.
	/// </summary>
	private void SetMaximumGeocodingLevel(String maximumGeocodingLevelString) {
		switch (maximumGeocodingLevelString.ToLower()){
			case "street":
				specification.MaximumGeocodingLevel = GeocodingLevel.Street;
				break;
			case "postalcode":
				specification.MaximumGeocodingLevel = GeocodingLevel.PostalCode;
				break;
			case "city":
				specification.MaximumGeocodingLevel = GeocodingLevel.City;
				break;
			case "subdivision":
				specification.MaximumGeocodingLevel = GeocodingLevel.Subdivision;
				break;
			case "countryregion":
				specification.MaximumGeocodingLevel = GeocodingLevel.CountryRegion;
				break;
			default:
				throw new UploadClientException("Bad MaximumGeocodingLevel option: \"" + maximumGeocodingLevelString + "\" : must be \"Street\",  \"PostalCode\",  \"City\", \"Subdivision\", or \"CountryRegion\"");
		}
	}
}

}
