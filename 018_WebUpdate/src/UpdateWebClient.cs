using System.Net;
using System.Threading.Tasks;
using CaldaNor;
using Branelor.WebUpdate;
using System.Windows.Forms;

class UpdateWebClient : WebClient, IWebClient
{
	public UpdateWebClient() : base()
	{
		
	}
	System.Net.IWebProxy IWebClient.Proxy 
	{
		get => Proxy; 
		set => Proxy = value; 
	}
	Task< string > IWebClient.DownloadStringTaskAsync ( string uri )
	{
		return DownloadStringTaskAsync( uri );
	}

}
