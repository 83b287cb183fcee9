/*
 * Message contract carrying artifacts as a streamed body, with project id and version as headers.
 */
using System.IO;
using System.ServiceModel;

namespace CI.Build
{
    [MessageContract]
    public class DownloadArtifactsMessage
    {
        [MessageHeader]
        public int projectId;

        [MessageHeader]
        public string version;

        [MessageBodyMember]
        public Stream stream;
    }
}
