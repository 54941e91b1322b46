using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace NETWORK_LIB
{
    /// <summary>
    /// The share-folder web server of the home cloud. It serves the files under Phy_Root_Folder on
    /// the stored web port, at 127.0.0.1 and at each local address; it creates the private folder of
    /// an owner and the public folder under Root_Folder_Rec. A device that is bound sends
    /// Login.xml?Type=FB&amp;FromDev=&lt;id&gt;, which creates its private folder.
    /// </summary>
    public class HttpServer
    {
        public const string Public_Folder_Name = "Public";

        public string Phy_Root_Folder = "";
        public string Root_Folder_Rec = "";
        public HttpListener Listener = new HttpListener();
        private List<string> Local_IP;

        public HttpServer(List<string> Local_IP_array)
        {
            Local_IP = Local_IP_array;
        }

        /// <summary>
        /// Listens on the Web_Port value of the HOMECLOUD key and answers requests on a background
        /// thread.
        /// </summary>
        public void start_Http_service()
        {
            string Web_Port = new MUT().Get_Web_Port(@"SOFTWARE\NORRANO\AppCenter\ApInfo\CloudStation\HOMECLOUD", "Web_Port", "8000");
            Listener.Prefixes.Add("http://127.0.0.1:" + Web_Port + "/");
            foreach (string IP in Local_IP)
            {
                if (IP != "127.0.0.1")
                {
                    Listener.Prefixes.Add("http://" + IP + ":" + Web_Port + "/");
                }
            }
            Listener.Start();

            Thread Serve_thread = new Thread(Serve);
            Serve_thread.IsBackground = true;
            Serve_thread.Start();
        }

        public void Create_Private_Folder(string Device_ID)
        {
            Directory.CreateDirectory(Path.Combine(Root_Folder_Rec, Device_ID));
        }

        public void Create_Public_Folder()
        {
            Directory.CreateDirectory(Path.Combine(Root_Folder_Rec, Public_Folder_Name));
        }

        private void Serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context = Listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        /// <summary>
        /// Login.xml with Type FB creates the private folder of FromDev; any other path is a file
        /// under the root folder, or 404.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            string Url_Path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            byte[] Body;

            if (string.Compare(Url_Path, "Login.xml", true) == 0)
            {
                string Device_ID = context.Request.QueryString["FromDev"];
                string Result = "Fail";
                if (context.Request.QueryString["Type"] == "FB" && !string.IsNullOrEmpty(Device_ID))
                {
                    Create_Private_Folder(Device_ID);
                    Result = "OK";
                }
                context.Response.ContentType = "text/xml";
                Body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><Login Result=\"" + Result + "\" />");
            }
            else
            {
                string File_Path = Path.Combine(Phy_Root_Folder, Url_Path.Replace('/', Path.DirectorySeparatorChar));
                if (!File.Exists(File_Path))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                context.Response.ContentType = "application/octet-stream";
                Body = File.ReadAllBytes(File_Path);
            }
            context.Response.Close(Body, false);
        }
    }
}
