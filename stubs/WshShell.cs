// Stand-in for the Windows Script Host shell object (a Windows COM server):
// CreateShortcut returns a shortcut that Save() writes as a small text file.
namespace IWshRuntimeLibrary
{
    using System.IO;

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            public Shortcut(string fullName) { FullName = fullName; }

            public string FullName { get; private set; }
            public string TargetPath { get; set; }
            public string IconLocation { get; set; }

            public void Save()
            {
                File.WriteAllText(FullName, "TargetPath=" + TargetPath + "\nIconLocation=" + IconLocation + "\n");
            }
        }
    }
}
