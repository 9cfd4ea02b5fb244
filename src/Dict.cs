using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Calderix.GUI
{
    /// <summary>
    /// UI texts by id, read from a language file with one "id=text" a line (lang/en.txt ships
    /// with the library).
    /// </summary>
    public sealed class Dict
    {
        private Dictionary<int, string> texts = new Dictionary<int, string>();

        public Dict(string fileName)
        {
            foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    texts[int.Parse(line.Substring(0, split))] = line.Substring(split + 1);
                }
            }
        }

        public string Get(int id)
        {
            return texts[id];
        }
    }
}
