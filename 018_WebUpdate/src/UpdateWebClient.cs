using System.Net;
using System.Threading;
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
		// The completion is posted to the calling thread's context: on a pool thread that got a
		// Windows Forms context from the proxy dialog nothing would pump it, so none is used.
		SynchronizationContext context = SynchronizationContext.Current;
		SynchronizationContext.SetSynchronizationContext( null );
		try
		{
			return DownloadStringTaskAsync( uri );
		}
		finally
		{
			SynchronizationContext.SetSynchronizationContext( context );
		}
	}

}
