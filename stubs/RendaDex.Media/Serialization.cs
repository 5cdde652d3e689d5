// Stand-in for the maker's RendaDex.Media library (RendaDex.Media.Serialization): only the members that VideoConvert calls.
using System.IO;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// 配置 T 从程序目录下的 T.xml 读取一次。
    /// </summary>
    public static class ConfigurationHelper<T>
    {
        static T current;

        public static T Current
        {
            get
            {
                if (current == null)
                {
                    current = XmlHelper.FromFile<T>(Path.Combine(FileHelper.AssemblyFolder, typeof(T).Name + ".xml"));
                }
                return current;
            }
        }
    }

    public class ServerConfiguration
    {
        public string WebIP4Server { get; set; }
        public int WebPort { get; set; }
    }
}
