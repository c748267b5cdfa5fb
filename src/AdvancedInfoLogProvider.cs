/*
 * Holds the shared provider whose info Log.Write adds as core info.
 */
namespace Alnotor
{
    public static class AdvancedInfoLogProvider
    {
        public static IAdvancedInfoLogProvider Instance { get; set; }
    }

}
