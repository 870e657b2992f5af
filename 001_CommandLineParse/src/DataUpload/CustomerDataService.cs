namespace DataUploadCS.CustomerDataService {

using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

/// <summary>
/// SOAP client of the customer data web service, as a web reference generates it.
/// </summary>
[WebServiceBinding(Name="CustomerDataServiceSoap", Namespace="http://tempuri.org/")]
public class CustomerDataService : SoapHttpClientProtocol {

	/// <summary>
	/// Returns the job ID that the later calls of this upload name.
	/// </summary>
	[SoapDocumentMethod("http://tempuri.org/StartUpload")]
	public string StartUpload(UploadSpecification specification){
		return (string)this.Invoke("StartUpload", new object[] {specification})[0];
	}

	/// <summary>
	/// Returns the byte count the service now holds for the job.
	/// </summary>
	[SoapDocumentMethod("http://tempuri.org/UploadData")]
	public long UploadData(string jobID, byte[] data, long offset){
		return (long)this.Invoke("UploadData", new object[] {jobID, data, offset})[0];
	}

	[SoapDocumentMethod("http://tempuri.org/FinishUpload")]
	public void FinishUpload(string jobID, long totalBytes){
		this.Invoke("FinishUpload", new object[] {jobID, totalBytes});
	}

	[SoapDocumentMethod("http://tempuri.org/GetJobState")]
	public JobState GetJobState(string jobID){
		return (JobState)this.Invoke("GetJobState", new object[] {jobID})[0];
	}
}

[XmlType(Namespace="http://tempuri.org/")]
public class UploadSpecification {
	public string DataSourceName;
	public string EntityTypeName;
	public LocationDataEnvironment Environment;
	public GeocodingLevel MaximumGeocodingLevel;
	public bool RejectAmbiguousGeocodes;
}

[XmlType(Namespace="http://tempuri.org/")]
public enum LocationDataEnvironment {
	Staging,
	Service
}

[XmlType(Namespace="http://tempuri.org/")]
public enum GeocodingLevel {
	Street,
	PostalCode,
	City,
	Subdivision,
	CountryRegion
}

[XmlType(Namespace="http://tempuri.org/")]
public enum JobState {
	Loading,
	Pending,
	InProcess,
	Completed,
	Failed
}

}
