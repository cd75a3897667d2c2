/*
 * Mirrors a map stored as XML and saves the result beside the input file. Main checks the single
 * argument, loads the document, then negates the first field of the G attribute on the first P
 * element. It then rewrites the coordinates of every S element, every O element and every child of
 * the first D element, and saves the changed document. Failures on the goal or on a single node
 * are swallowed so the rest still runs; a load or save failure prints an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Globalization;

namespace T4MMapFlipper
{
    class Program
    {
        enum MapOrientation
        {
            X,
            Y
        }
        static void Main(string[] args)
        {
            bool errorOccurred = false;
            // No arguments shows the help text, and two or more is an error. Only a single
            // argument goes on to the file check.
            switch (args.Length)
            {
                case 0:
                    args = new string[] { @"/?" };
                    break;
                case 1:
                    break;
                default:
                    errorOccurred = true;
                    break;
            }
            if (!errorOccurred && args[0] == @"/?")
            {
                Console.WriteLine("The application flips T4M maps. It takes one argument, the XML file path of the map. The output will be in the same folder with a different extension.");
            }
            else if (!errorOccurred && File.Exists(args[0]))
            {

                XmlDocument map = new XmlDocument();
                try
                {
                    map.Load(args[0]);
                }
                catch (Exception)
                {
                    errorOccurred = true;
                }
                if (!errorOccurred)
                {
                    try
                    {

                        // If there is no P element, the null result makes the next lines throw.
                        // The catches swallow that, so the goal is skipped and flipping continues.
                        XmlNode map_settings = map.GetElementsByTagName("P")[0];

                        try
                        {
                            // G holds comma-separated numbers, and only the first is negated, e.g.
                            // "3.5,2" becomes "-3.5,2". Invariant culture keeps "." as the decimal
                            // separator when parsing and writing.
                            string[] goal = map_settings.Attributes.GetNamedItem("G").Value.Split(',');
                            double oldvalue = double.Parse(goal[0], CultureInfo.InvariantCulture);
                            //first one is X
                            goal[0] = (-oldvalue).ToString(CultureInfo.InvariantCulture);
                            map_settings.Attributes.GetNamedItem("G").Value = string.Join(",", goal);
                        }
                        catch (Exception)
                        { }
                    }
                    catch (Exception)
                    {

                    }
                    XmlNodeList spawns = map.GetElementsByTagName("S");
                    // This takes only the children of the first D element. Non-element children
                    // such as text nodes have null Attributes, so they throw below and are
                    // skipped.
                    XmlNodeList data = map.GetElementsByTagName("D")[0].ChildNodes;
                    XmlNodeList objects = map.GetElementsByTagName("O");

                    List<XmlNodeList> lists = new List<XmlNodeList>() { spawns, data, objects };

                    foreach (var nodes in lists)
                    {
                        foreach (XmlNode item in nodes)
                        {
                            // Each node is handled in its own try, so one bad node does not stop
                            // the loop. X is written before P and C are read, so a later failure
                            // leaves that node with X already changed.
                            try
                            {
                                double oldvalue = double.Parse(item.Attributes.GetNamedItem("X").Value, CultureInfo.InvariantCulture);
                                // X is reflected around 800, e.g. 300 becomes 500 and 850 becomes
                                // -50.
                                item.Attributes.GetNamedItem("X").Value = (800 - oldvalue).ToString(CultureInfo.InvariantCulture);
                                switch (item.Name)
                                {
                                    case "S":
                                        String[] position = item.Attributes.GetNamedItem("P").Value.Split(',');
                                        // For S, only the fifth comma-separated field of P is
                                        // negated. P needs at least five fields, or the node is
                                        // skipped after its X change.
                                        position[4] = (-double.Parse(position[4], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                                        item.Attributes.GetNamedItem("P").Value = String.Join(",", position);
                                        break;
                                    case "O":
                                        position = item.Attributes.GetNamedItem("P").Value.Split(',');
                                        // For O, the first field of P is negated, matching the
                                        // sign change applied to the goal's first field.
                                        position[0] = (-double.Parse(position[0], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                                        item.Attributes.GetNamedItem("P").Value = string.Join(",", position);
                                        int orientation = Int32.Parse(item.Attributes.GetNamedItem("C").Value);
                                        // C values are swapped in pairs, 12 with 13 and 15 with
                                        // 16. Any other value is written back unchanged.
                                        switch (orientation)
                                        {
                                            case 12:
                                                orientation = 13;
                                                break;
                                            case 13:
                                                orientation = 12;
                                                break;
                                            case 15:
                                                orientation = 16;
                                                break;
                                            case 16:
                                                orientation = 15;
                                                break;
                                            default:
                                                break;
                                        }
                                        item.Attributes.GetNamedItem("C").Value = orientation.ToString();
                                        break;
                                    default:
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    try
                    {
                        // The output path comes from the input path with its extension replaced,
                        // so "map.xml" saves as "map.flipped.xml" in the same folder.
                        map.Save(Path.ChangeExtension(args[0], "flipped.xml"));
                        Console.WriteLine("Done flipping map.");
                    }
                    catch (Exception)
                    {
                        errorOccurred = true;
                    }
                }
            }
            else
            {
                errorOccurred = true;
            }
            if (errorOccurred)
            {
                Console.WriteLine("An error occurred.");
            }
            // Every path ends here and waits for a key before exiting.
            Console.WriteLine("Press any key to exit.");
            Console.ReadKey(intercept: true);
            Console.WriteLine("Exiting. . . ");
        }
    }
}
