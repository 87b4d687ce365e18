// Stand-in for the viewer-core SDK, which cannot be had here: the logger the core writes to.
namespace GalreRo.RemoteCoreSDK.Viewer.Logging
{
    /// <summary>Receives the core's connect, disconnect and error lines.</summary>
    public interface ILogger
    {
        void Log(string message);
    }
}
