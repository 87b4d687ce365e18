using System;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Text;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF
{
	/// <summary>
	/// LOG
	/// </summary>
	class LOG
	{
	
		//ログファイル
		FileStream fs;
		int connectSucess=0;
		public void MakeLogFile()		
		{
			//log will be created in  %windir%/INCOPS3/log/pc2link_c_yyyyMMddHHmmss.log
	  		//ファイルパス

			string filepath = System.Environment.GetEnvironmentVariable("windir");
          	filepath += "\\INCOPS3\\log\\pc2link_c_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".log";
	  		// File.Create throws if the folder is missing.
	  		fs = File.Create(filepath);//生成.log
		}

		public void WriteLog(int flag,string remoteIP)
		{
	   		string nowTime=DateTime.Now.ToString("yyyyMMddHHmmss");
     		string Fremote=TransIP(remoteIP);
     		// Empty when the host has no IPv4 address; TransIP then returns it as it is.
     		string Floacl=TransIP(GetLoclaIP());

			string deb = "";

			switch(flag)
			{
			case 1: 
				deb += "CCON ";
				connectSucess = 1;
				break;
			case 2: 
				deb += "CBPW ";
				break;
			case 3: 
				deb += "CDENY ";
				break;
			case 4:  
				deb += "CNSV ";
				break;
			case 5:  
				deb += "CDCON ";
				break;
			}
	 
			deb += nowTime;
			// Entries carry no separator or line break, so consecutive writes run together in the
			// file.
			deb = deb + Floacl + Fremote;
			byte[] info = new ASCIIEncoding().GetBytes(deb);
			fs.Write(info,0,info.Length);
		}

		public void Close(int flag,string remoteIP)
		{
			if (fs != null)
			{
				fs.Close();
			}
		}

		private	string TransIP(string ip)
		{
			string[] str = (ip ?? "").Split('.');
			// A host name, an IPv6 address or no address at all is written as it stands.
			if (str.Length != 4)
			{
				return ip;
			}
			for (int i = 0; i < 4; i++)
			{
				//3桁表示化
				str[i] = str[i].PadLeft(3,'0');
			}
			string res = "";
			for (int j = 0; j < 4; j++)
			{
				res += str[j];
				if (j != 3)
				{
					res += ".";
				}
			}
			return res;
		}

		private	string GetLoclaIP()
		{
			string ip = "";
			foreach (IPAddress ipa in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
			{
				// Only IPv4 is kept; with several, the last one listed wins.
				if (ipa.AddressFamily == AddressFamily.InterNetwork)
				{
					ip = ipa.ToString();
				}
			}
			return ip;
		}
	
	}
}
