/*
 * Loads an FMI 2.0 model description XML into an Fmi2Model, numbers its variables for display and
 * decides whether a named variable may be set. LoadFmiFile must run first, because it records the
 * documentation page paths beside the description file and builds the model that the other two
 * methods take.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace BelreVan.ScriptExcute.Fmu
{
    public class AnalyzingFmuDescription
    {
        /// <summary>
        /// These two paths are shared static state. Each load overwrites both of them, and a path
        /// with no directory part leaves the values from an earlier load in place.
        /// </summary>
        public static string IndexHtmlPath { get; private set; }
        public static string ResultHtmlPath { get; private set; }
        public static Fmi2Model LoadFmiFile(string fmuDescriptionPath)
        {
            // FMI 파일 및 index 파일 경로 설정
            string directoryPath = Path.GetDirectoryName(fmuDescriptionPath);
            if (directoryPath != null)
            {
                IndexHtmlPath = Path.Combine(directoryPath, "documentation", "index.html");
                ResultHtmlPath = Path.Combine(directoryPath, "documentation", "result.html");
            }

            // XDocument.Load throws on a missing file or malformed XML, before any model is built.
            XDocument xDoc = XDocument.Load(fmuDescriptionPath);
            Fmi2Model fmi2Model = new Fmi2Model(xDoc.Root);
            return fmi2Model;
        }

        public static List<Fmi2ModelView> GetFmiModelView(Fmi2Model fmi2Model)
        {
            List<Fmi2ModelView> lst = new List<Fmi2ModelView>();
            // Numbers start at 1 and follow the order of ModelVariables, so the third variable
            // gets 3.
            int num = 0;
            foreach (var model in fmi2Model.ModelVariables)
            {
                ++num;

                Fmi2ModelView m = new Fmi2ModelView(model, num);
                lst.Add(m);

            }
            return lst;
        }

        public static bool ValidateProperty(string propertyName, Fmi2Model fmi2Model)
        {
            // An unknown name gives false. Inputs, outputs and variables whose initial is exact or
            // approx give true, and everything else gives false. Input and independent variables
            // always carry an empty Initial.
            ScalarVariable scalarVariable = fmi2Model.ModelVariables.Find(mv => mv.Name == propertyName);
            if (scalarVariable != null)
            {
                if (scalarVariable.Causality == "input" || scalarVariable.Initial == "exact" || scalarVariable.Initial == "approx")
                {
                    return true;
                }
                else if (scalarVariable.Causality == "output")
                {
                    return true;
                }
                else if (scalarVariable.Initial == "calculated" || scalarVariable.Causality == "independent")
                {
                    return false;
                }
            }

            return false;
        }
    }
}
