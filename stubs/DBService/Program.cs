// Stand-in for the DB web service (Services/DBService.asmx): listens on the server configuration's WebIP4Server and
// WebPort and answers the SOAP calls that DBServiceClient sends, GetResouce and SaveResource, from records kept in
// memory by Path. Each call is printed.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using RendaDex.Media.Serialization;

namespace DBService
{
    static class Program
    {
        static void Main()
        {
            Dictionary<string, string> records = new Dictionary<string, string>();
            ServerConfiguration config = ConfigurationHelper<ServerConfiguration>.Current;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/Services/DBService.asmx/", config.WebIP4Server, config.WebPort));
            listener.Start();
            Console.WriteLine("DBService listening on {0}", string.Join(" ", listener.Prefixes));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                ns.AddNamespace("t", "http://tempuri.org/");
                XmlNode call = request.SelectSingleNode("/soap:Envelope/soap:Body/t:*", ns);
                string result = "";
                string record;
                if (call != null && call.LocalName == "GetResouce")
                {
                    string path = call.SelectSingleNode("t:path", ns).InnerText;
                    if (records.TryGetValue(path, out record))
                    {
                        result = "<GetResouceResult>" + record + "</GetResouceResult>";
                    }
                    Console.WriteLine("GetResouce {0}: {1}", path, record ?? "null");
                }
                else if (call != null && call.LocalName == "SaveResource")
                {
                    XmlNode resource = call.SelectSingleNode("t:resource", ns);
                    record = resource.InnerXml;
                    records[resource.SelectSingleNode("t:Path", ns).InnerText] = record;
                    Console.WriteLine("SaveResource {0}", record);
                }
                else
                {
                    Console.WriteLine("unknown call: {0}", request.OuterXml);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                    continue;
                }
                byte[] body = Encoding.UTF8.GetBytes(string.Format(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<{0}Response xmlns=\"http://tempuri.org/\">{1}</{0}Response></soap:Body></soap:Envelope>", call.LocalName, result));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
