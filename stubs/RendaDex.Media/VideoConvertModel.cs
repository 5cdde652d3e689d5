// Stand-in for the maker's RendaDex.Media library (RendaDex.Media.Model.NetWork): the task that a .tk file holds as XML.
namespace RendaDex.Media.Model.NetWork
{
    public class VideoConvertModel
    {
        public string SourceFile { get; set; }
        public string Flv { get; set; }
        public string Mp4 { get; set; }
        public string Jpg { get; set; }
        public bool DeleteSource { get; set; }
    }
}
