using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The store, social and promo links, asked of the game's server when the menu loads (sent to a server on this machine).
public class LinkTests : GameTest
{
	[Fact]
	public void TheLinksTheServerSendsReplaceTheDefaultsAndAreAskedForOnceADay()
	{
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		HttpListener server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		string asked = null;
		int requests = 0;
		new Thread(() =>
		{
			while (server.IsListening)
			{
				HttpListenerContext context;
				try { context = server.GetContext(); } catch (HttpListenerException) { return; }
				requests++;
				asked = WebUtility.UrlDecode(new StreamReader(context.Request.InputStream).ReadToEnd());
				byte[] answer = Encoding.UTF8.GetBytes("{\"data\":{\"links\":[{\"key\":\"AK_Promo\",\"url\":\"http://promo.test/\"},{\"key\":\"AK_Unknown\",\"url\":\"http://other.test/\"},{\"key\":\"AK_Twitter\",\"url\":\"file:///sdcard/twitter.html\"}]}}");
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
		string host = HeadlessPlayer.ServerHost;
		HeadlessPlayer.ServerHost = "127.0.0.1:" + port;
		try
		{
			BootToMenu();
			SessionTests.Wait(() => AddressKeeper.PromoAddress == "http://promo.test/");
			Assert.Equal("http://promo.test/", AddressKeeper.PromoAddress);
			Assert.Contains("retrieveGameLinks", asked);
			Assert.False(PlayerPrefs.HasKey("AK_Unknown"));
			// a link that is no web or store address is not kept
			Assert.NotEqual("file:///sdcard/twitter.html", AddressKeeper.TwitterAddress);

			// asked again the same day (as each return to the menu does), nothing is sent
			AddressKeeper.RequestAddresses();
			Thread.Sleep(100);
			HeadlessPlayer.Frames(30);
			Assert.Equal(1, requests);
		}
		finally
		{
			HeadlessPlayer.ServerHost = host;
			server.Stop();
		}
	}
}
