// Stand-in for the maker's WinUtils.eft.CoProcess, which decodes the vendor bank numbers stored
// as binary (EftRepository.VendorAccountAndRoutingNumbers). It is a hidden decoder: this stand-in
// decodes nothing and passes the value through unchanged.
namespace WinUtils.eft
{
	public class CoProcess
	{
		public string DeProcess(string value)
		{
			return value;
		}
	}
}
