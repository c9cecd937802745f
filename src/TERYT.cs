/*
 * Loads territorial codes from an XML file into a code-to-name map and answers lookups from that
 * map instead of a sheet.
 */
using System.Collections.Generic;

using System.Xml;
using System.IO;

namespace SwdeFileModule
{
  public class TERYT:ExcelDictionary
  {
    Dictionary<string, string> pairs = new Dictionary<string, string>();

    public TERYT(string dir)
    {
      XmlDocument teritory = new XmlDocument();
      teritory.XmlResolver = null;
      FileStream stream = File.OpenRead(dir + "slowniki\\TERC.xml");
      teritory.Load(stream);
      stream.Close();
      string code;
      foreach (XmlNode territories in teritory.ChildNodes[1].ChildNodes[0].ChildNodes)
      {
        // The first three child texts form the code, and only six-character codes are kept. When a
        // code repeats, the first name wins.
        code = territories.ChildNodes[0].InnerText +
                territories.ChildNodes[1].InnerText + territories.ChildNodes[2].InnerText;
        if (code.Length == 6)
          if (!pairs.ContainsKey(code))
            pairs.Add(code, territories.ChildNodes[4].InnerText);
      }
    }

    public override string GetValue(params string[] args)
    {
      // Joins the three args into one code; an unknown code throws KeyNotFoundException.
      return pairs[args[0] + args[1] + args[2]];
    }
  }
}
