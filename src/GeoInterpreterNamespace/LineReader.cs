/*
 * Parses one script line into a command object, chosen by its first two characters. "#c" gives a
 * CreateLayerCommand, "#d" an OpenDictionaryCommand, and "Pl" a PlaceGeo. Lines shorter than three
 * characters, and any other prefix, give null. The PlaceGeo patterns are built from the
 * quoted-literal pattern name. If a regex finds no match, g[0] throws, and the caller handles that
 * as a bad line.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SwdeFileModule.GeoInterpreterNamespace
{
    public static class LineReader
    {
        /// <summary>
        /// Matches a single-quoted literal with at least one character; (.)+ is greedy, so it can
        /// run across several quoted parts.
        /// </summary>
        public static String name="(\\'(.)+\\')";
        

        public static TextValue GetProperTextValue(String stringToParse)
        {
            // A leading quote marks a literal, and its first and last characters are dropped
            // ("'ab'" becomes "ab"). Anything else is treated as a dictionary call text.
            if (stringToParse[0] == '\'')
            {
                return new Name(stringToParse.Substring(1, stringToParse.Length - 2));
            }
            else
            {
                return new DictionaryCall(stringToParse);
            }
        }

        public static Committee ReadLine(String line,String directory)
        {
      
                // GetDictionaryValue( followed by at least two quoted arguments, separated only by
                // commas.
                String getter1Param = "GetDictionaryValue\\(("+name+",)+" + name + "\\)";
                String getter = "((" + name +")|(" + getter1Param + "))";
                // GenerateDescription( followed by at least two getters, each a literal or a
                // GetDictionaryValue call.
                String descriptiongetter = "GenerateDescription\\(("+getter+",)+" + getter + "\\)";
                if (line.Length<3)
                    return null;
                else if (line.Substring(0, 2) == "#c")
                {
                    // The single character before the quote lets any separator follow
                    // "#create_layer".
                    Regex layerGetter = new Regex("#create_layer.'(?<layer>(.)+)'(?<def>..default)?");
                    CreateLayerCommand c = new CreateLayerCommand();
                    c.Directory = directory;
                    MatchCollection g = layerGetter.Matches(line);
                    c.Name = g[0].Groups["layer"].Value;
                    // The default flag comes from "-default" appearing anywhere in the line, not
                    // from the def group.
                    if (line.Contains("-default")) c.Default = true;
                    if (c.Name == "") throw new Exception("Zla nazwa warstwy"); 
                    return c;
                }
                else if (line.Substring(0,2)=="#d")
                {
                    Regex dictionaryGetter = new Regex("#dictionary.'(?<name>(.)+)'.'(?<path>(.)+)'");
                    OpenDictionaryCommand man = new OpenDictionaryCommand();
                    man.Name = dictionaryGetter.Matches(line)[0].Groups["name"].Value;
                    man.Path = dictionaryGetter.Matches(line)[0].Groups["path"].Value;
                    if (man.Path == "" || man.Name=="") throw new Exception("Zla definicja slownika");
                    return man;
              }
               else if (line.Substring(0, 2) == "Pl")
               {
                  // The separators are bare commas with no whitespace allowed, so the arguments
                  // must be written without spaces. The line must end in ");".
                  Regex placeGeoGetter = new Regex("PlaceGeo\\((?<table>" + getter + ")," + "(?<layer>" + getter + ")"+
                      ",(?<description>" + descriptiongetter+ ")\\);");
                  PlaceGeo p = new PlaceGeo();
                  MatchCollection g = placeGeoGetter.Matches(line);
                  p.TableName = GetProperTextValue(g[0].Groups["table"].Value);
                  p.LayerName = GetProperTextValue(g[0].Groups["layer"].Value);
                  // The whole GenerateDescription(...) text is passed on for DescribtionGenerator
                  // to parse.
                  p.DG = new DescribtionGenerator(g[0].Groups["description"].Value);
                  return p;
              }
                else
                    return null;
        }
    }
}
