using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// The part's own web reference to the vendor connector service (the proxy file is not in the
// first commit): a SOAP client with the one call DigitalAnalyticsLicense makes.
namespace da_DataProcessAPP.DGI.VC
{
	[WebServiceBinding( Name = "VendorConnectorSoap", Namespace = "http://tempuri.org/" )]
	public class VendorConnector : SoapHttpClientProtocol
	{
		[SoapDocumentMethod( "http://tempuri.org/getVendorInfoByFunction", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped )]
		public VendorInfo[] getVendorInfoByFunction( string token, string password, string function )
		{
			object[] results = this.Invoke( "getVendorInfoByFunction", new object[] { token, password, function } );
			return (VendorInfo[])results[0];
		}
	}

	[XmlType( Namespace = "http://tempuri.org/" )]
	public class VendorInfo
	{
		public string VendorName;
		public string DealerSettings;
	}
}
