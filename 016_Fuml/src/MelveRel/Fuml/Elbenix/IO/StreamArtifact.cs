/*
 * Wraps an already-open stream as a repository artifact for the loader. The namespace URI stays
 * null unless the two-argument constructor is used. getURN returns a fresh GUID on every call, so
 * two calls give different values.
 */
using Fuml.Elbenix.Repository;

namespace MelveRel.Fuml.Elbenix.IO
{
    public class StreamArtifact : IRepositoryArtifact
    {

        private Stream _stream;
        private string _namespaceURI;

        public StreamArtifact(Stream stream)
        {
            _stream = stream;
        }

        public StreamArtifact(Stream stream, string namespaceURI) : this(stream)
        {
            _namespaceURI = namespaceURI;
        }


        public Stream GetStream()
        {
            return _stream;
        }

        public string getNamespaceURI()
        {
            return _namespaceURI;
        }

        public string getURN()
        {
            return System.Guid.NewGuid().ToString();
        }
    }
}
