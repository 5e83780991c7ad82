using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace da_ConfigureAPP.DGI.VC
{
	/// <summary>
	/// Client proxy of the vendor connector web service (the web reference "DGI.VC"), with the
	/// calls frmVC and frmAdmin make. The service address comes from the dealer connection
	/// settings through Url.
	/// </summary>
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[WebServiceBinding(Name = "VendorConnectorSoap", Namespace = "http://tempuri.org/")]
	public class VendorConnector : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("http://tempuri.org/CheckServerStatus", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void CheckServerStatus(bool checkDatabase, bool checkVendors)
		{
			this.Invoke("CheckServerStatus", new object[] { checkDatabase, checkVendors });
		}

		[SoapDocumentMethod("http://tempuri.org/getVendorInfoByFunction", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public VendorInfo[] getVendorInfoByFunction(string authToken, string authPassword, string function)
		{
			object[] results = this.Invoke("getVendorInfoByFunction", new object[] { authToken, authPassword, function });
			return (VendorInfo[])results[0];
		}
	}

	[XmlType(Namespace = "http://tempuri.org/")]
	public class VendorInfo
	{
		public string VendorName { get; set; }
		public string DealerSettings { get; set; }
	}
}
