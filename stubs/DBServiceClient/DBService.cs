// Stand-in for the maker's DBServiceClient library: the SOAP client of the DB web service (Services/DBService.asmx),
// as a web reference makes it, with the calls that VideoConvert makes.
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace DBServiceClient.DBClient
{
    [WebServiceBinding(Name = "DBServiceSoap", Namespace = "http://tempuri.org/")]
    public class DBService : SoapHttpClientProtocol
    {
        /// <summary>
        /// 按路径读资源记录，没有时返回 null。
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetResouce", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ResourceModel GetResouce(string path)
        {
            return (ResourceModel)Invoke("GetResouce", new object[] { path })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/SaveResource", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SaveResource(ResourceModel resource)
        {
            Invoke("SaveResource", new object[] { resource });
        }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class ResourceModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public string Extension { get; set; }
        public string Category { get; set; }
        public string Hash { get; set; }
        public DateTime ModifyTime { get; set; }
        public string ModifyUser { get; set; }
        public decimal Duration { get; set; }
        public int State { get; set; }
    }
}
