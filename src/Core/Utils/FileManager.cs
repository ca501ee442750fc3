using System;
using System.IO;
using System.Threading.Tasks;

namespace Torrarex.Core.Utils
{
    /// <summary>
    /// Writes the app's files into its folder of the user's local application data.
    /// </summary>
    public class FileManager
    {
        public static readonly FileManager Current = new FileManager();

        /// <summary>
        /// Writes the text to the named file in the app's folder, making the folder when missing.
        /// </summary>
        public async Task WriteTextFileAsync(string text, string fileName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify), "Torrarex");
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, fileName), text);
        }
    }
}
