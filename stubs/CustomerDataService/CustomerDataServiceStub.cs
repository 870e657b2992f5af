// Stand-in for the customer data web service, which can't be reached here: a small SOAP 1.1
// server that does the work of StartUpload, UploadData, FinishUpload and GetJobState for
// DataUploadCS, and keeps each loaded file under its working folder.
// Start: mono CustomerDataServiceStub.exe <port> <user name> <password>
namespace CustomerDataServiceStub {

using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

internal class CustomerDataServiceStub {

	private class Job {
		public XmlElement specification;
		public string state = "Loading";
		public MemoryStream data = new MemoryStream();
	}

	private static Hashtable jobs = new Hashtable();

	static void Main(string[] args){
		string account = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2]));
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
		listener.Start();
		while (true){
			HttpListenerContext context = listener.GetContext();
			HttpListenerResponse response = context.Response;
			if (context.Request.Headers["Authorization"] != account){
				response.StatusCode = 401;
				response.AddHeader("WWW-Authenticate", "Basic realm=\"CustomerDataService\"");
				response.Close();
				continue;
			}
			string body;
			try{
				XmlDocument request = new XmlDocument();
				request.Load(context.Request.InputStream);
				XmlNode call = request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
				body = "<" + call.LocalName + "Response xmlns=\"http://tempuri.org/\">" + Answer(call) + "</" + call.LocalName + "Response>";
			}
			catch(Exception e){
				// A SOAP fault, which the client raises as a SoapException with this message.
				response.StatusCode = 500;
				body = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
			}
			byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
			response.ContentType = "text/xml; charset=utf-8";
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
	}

	/// <summary>
	/// Does the work of one call and returns the content of its response element.
	/// </summary>
	private static string Answer(XmlNode call){
		string jobID = Value(call, "jobID");
		if (call.LocalName == "StartUpload"){
			Job newJob = new Job();
			newJob.specification = (XmlElement)call.FirstChild;
			if (Value(newJob.specification, "DataSourceName") == "" || Value(newJob.specification, "EntityTypeName") == ""){
				throw new ApplicationException("DataSourceName and EntityTypeName must be given");
			}
			jobID = Guid.NewGuid().ToString();
			jobs[jobID] = newJob;
			string fields = "";
			foreach (XmlNode field in newJob.specification.ChildNodes){
				fields += " " + field.LocalName + "=" + field.InnerText;
			}
			Console.WriteLine("StartUpload " + jobID + fields);
			return "<StartUploadResult>" + jobID + "</StartUploadResult>";
		}
		Job job = (Job)jobs[jobID];
		if (job == null){
			throw new ApplicationException("Unknown job ID: \"" + jobID + "\"");
		}
		string result = null;
		switch (call.LocalName){
			case "UploadData":
				if (job.state != "Loading"){
					throw new ApplicationException("Job \"" + jobID + "\" is " + job.state + ", not Loading");
				}
				byte[] data = Convert.FromBase64String(Value(call, "data"));
				job.data.Position = Int64.Parse(Value(call, "offset"));
				job.data.Write(data, 0, data.Length);
				result = job.data.Length.ToString();
				break;
			case "FinishUpload":
				// The job is loaded here, before the answer, so it ends Completed or Failed.
				long totalBytes = Int64.Parse(Value(call, "totalBytes"));
				job.state = "Failed";
				if (job.data.Length == totalBytes && totalBytes > 0){
					string folder = Value(job.specification, "Environment");
					Directory.CreateDirectory(folder);
					File.WriteAllBytes(Path.Combine(folder, Value(job.specification, "DataSourceName") + "." + Value(job.specification, "EntityTypeName")), job.data.ToArray());
					job.state = "Completed";
				}
				break;
			case "GetJobState":
				result = job.state;
				break;
			default:
				throw new ApplicationException("Unknown operation: " + call.LocalName);
		}
		Console.WriteLine(call.LocalName + " " + jobID + " " + job.data.Length + " bytes " + job.state);
		if (result == null){
			return "";
		}
		return "<" + call.LocalName + "Result>" + result + "</" + call.LocalName + "Result>";
	}

	/// <summary>
	/// The text of the child element with this local name, or "" when there is none.
	/// </summary>
	private static string Value(XmlNode parent, string name){
		foreach (XmlNode child in parent.ChildNodes){
			if (child.LocalName == name){
				return child.InnerText;
			}
		}
		return "";
	}
}

}
