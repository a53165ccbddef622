/*
 * Exercises the script layer through its public entry points. SLEngine runs a DefaultSLTranslate
 * script against a variable dictionary that it updates in place, evaluates conditions, and reports
 * compile errors. CollaborationParameters pulls variable names, read/write directions and
 * expression kinds out of text. AnalyzingFmuDescription and FmuExecuteService read and unpack FMU
 * files, and CollaborationScriptContent strips time units and splits a {language:..}{body}
 * wrapper. Each test builds its own inputs, and the two file tests remove their temporary files in
 * finally blocks.
 */
using BelreVan.ScriptExcute;
using BelreVan.ScriptExcute.Fmu;
using BelreVan.ScriptExcute.SESL;
using Xunit;

namespace MelveRel.Engine.Tests
{
    public class ScriptExcuteTests
    {
        [Fact]
        public void A_script_runs_compiled_and_reports_the_variables_it_changed()
        {
            // The dictionary mixes int, double and string values, and the script assigns only
            // count and speed, so name must stay out of the changed set.
            var vars = new Dictionary<string, object> { { "count", 2 }, { "speed", 1.5 }, { "name", "a" } };
            // The trailing "// doubled" is part of the script text, so the run has to get past a
            // line comment inside the script.
            var engine = new SLEngine(new DefaultSLTranslate("count = count + 3;\nspeed = speed * 2; // doubled"));

            Assert.True(engine.TryRun(vars, out var changed));

            // count is 2 + 3 = 5 and speed is 1.5 * 2 = 3.0, read back from the same dictionary
            // that was passed in, so results are written in place.
            Assert.Equal(5, vars["count"]);
            Assert.Equal(3.0, vars["speed"]);
            // The keys are sorted before comparing, so the order of the changed dictionary does
            // not matter.
            Assert.Equal(new[] { "count", "speed" }, changed.Keys.OrderBy(k => k));
        }

        [Fact]
        public void A_variable_in_a_condition_before_an_assignment_is_read_as_its_value()
        {
            var vars = new Dictionary<string, object> { { "a", 3 }, { "b", 0 }, { "c", 0 }, { "s", "x" } };
            // The first condition uses plain a and the second uses @a; both must read the value 3.
            // s += "y" appends to the string value.
            var engine = new SLEngine(new DefaultSLTranslate("if (a > 1) b = 2;\nif (@a > 2) c = 1;\ns += \"y\";"));

            Assert.True(engine.TryRun(vars, out _));

            // a > 1 holds, so b becomes 2; @a > 2 holds, so c becomes 1; "x" + "y" gives "xy".
            Assert.Equal(new object[] { 2, 1, "xy" }, new[] { vars["b"], vars["c"], vars["s"] });
        }

        [Fact]
        public void Conditions_are_evaluated_directly_or_compiled_when_they_are_no_plain_expression()
        {
            var vars = new Dictionary<string, object> { { "x", 3 }, { "y", -2.5 }, { "mode", "auto" } };

            // With x = 3 and mode "auto", the SESL-wrapped condition holds; the string literal
            // uses single quotes.
            Assert.True(new SLEngine(new DefaultSLTranslate("{language:SESL}{x > 1 && mode == 'auto'}")).EvalCond(vars));
            // With x = 3, x * 2 is 6, which is not <= 5, so the result is false.
            Assert.False(new SLEngine(new DefaultSLTranslate("x * 2 <= 5")).EvalCond(vars));
            // Math.Abs is no function of the expression evaluator: the condition is compiled.
            Assert.True(new SLEngine(new DefaultSLTranslate("x > 1 && Math.Abs(y) < 3")).EvalCond(vars));
        }

        [Fact]
        public void A_script_with_an_error_does_not_compile_and_says_why()
        {
            var engine = new SLEngine(new DefaultSLTranslate("count = (count + 1;"));

            // The unbalanced parenthesis makes compilation fail, and the error text must quote the
            // offending source line.
            Assert.False(engine.TryComplied(new Dictionary<string, object> { { "count", 1 } }, out var errors));
            Assert.Contains("count = (count + 1;", errors.ToString());
        }

        [Fact]
        public void Parameters_and_their_directions_are_read_from_an_expression()
        {
            // Names come back in order of appearance. The dotted name a.b stays whole, the
            // function name max and the literal 2 are left out, and the @ prefix on d is kept.
            Assert.Equal(new[] { "a.b", "c", "@d" }, CollaborationParameters.GetVariableParameters("a.b + max(c, 2) * @d"));
            // y is assigned and also read on the right side, and maps to 3; x is only read, and
            // maps to 1.
            Assert.Equal(new Dictionary<string, int> { { "y", 3 }, { "x", 1 } }, CollaborationParameters.GetParametersDirection("y = x + y"));
            // An assignment counts as type 0 even when the assigned value is itself a comparison;
            // a bare comparison is type 1.
            Assert.Equal(0, CollaborationParameters.GetExpressType("y = x >= 1"));
            Assert.Equal(1, CollaborationParameters.GetExpressType("x >= 1"));
        }

        [Fact]
        public void A_model_description_loads_units_without_a_base_unit_and_every_display_unit()
        {
            // A GUID file name keeps separate runs from colliding in the shared temp folder.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // Unit "1" has no BaseUnit child, and "rad/s" has a BaseUnit and two DisplayUnit
            // children.
            File.WriteAllText(path, "<fmiModelDescription fmiVersion=\"2.0\" modelName=\"m\"><CoSimulation modelIdentifier=\"m\"/>"
                + "<UnitDefinitions><Unit name=\"1\"/><Unit name=\"rad/s\"><BaseUnit s=\"-1\" rad=\"1\"/>"
                + "<DisplayUnit name=\"deg/s\" factor=\"57.2957795130823\"/><DisplayUnit name=\"rpm\" factor=\"9.54929658551372\"/></Unit></UnitDefinitions>"
                + "<ModelVariables/><ModelStructure/></fmiModelDescription>");
            try
            {
                var model = AnalyzingFmuDescription.LoadFmiFile(path);

                // A unit without a BaseUnit element must give null, not an empty base-unit object.
                Assert.Null(model.UnitDefinitions[0].BaseUnits);
                // Display units keep their document order.
                Assert.Equal(new[] { "deg/s", "rpm" }, model.UnitDefinitions[1].DisplayUnits.Select(d => d.Name));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Extracting_an_updated_archive_of_the_same_name_replaces_the_earlier_files()
        {
            // Both archives get the same file name but sit in separate "old" and "new" subfolders
            // under one GUID folder.
            string name = Guid.NewGuid() + ".fmu", folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // extracted is passed by ref to both extraction calls and is filled in by them; it
            // stays null if no extraction sets it.
            string extracted = null;
            try
            {
                foreach (var version in new[] { "old", "new" })
                {
                    string archive = Path.Combine(folder, version, name);
                    Directory.CreateDirectory(Path.GetDirectoryName(archive));
                    using (var zip = System.IO.Compression.ZipFile.Open(archive, System.IO.Compression.ZipArchiveMode.Create))
                    using (var writer = new StreamWriter(zip.CreateEntry("modelDescription.xml").Open()))
                        writer.Write(version);
                    // The archive is extracted right after it is written, so the "new" extraction
                    // comes after the "old" one with the same archive name.
                    FmuExecuteService.Instance().ExtractToDirectory(archive, ref extracted);
                }

                // Only the second archive's content may remain in the extracted folder.
                Assert.Equal("new", File.ReadAllText(Path.Combine(extracted, "modelDescription.xml")));
            }
            finally
            {
                Directory.Delete(folder, true);
                // The extraction folder is deleted only if an extraction set it; folder holds the
                // source archives.
                if (extracted != null) Directory.Delete(extracted, true);
            }
        }

        [Fact]
        public void A_time_expression_loses_its_unit_and_keeps_its_language()
        {
            // Surrounding spaces are trimmed and the trailing "s" unit is dropped.
            Assert.Equal("x*2", CollaborationScriptContent.GteTimeScript(" x*2s "));
            // "500ms" becomes "500": the unit is removed and the number is not scaled.
            Assert.Equal("500", CollaborationScriptContent.GteTimeScript("500ms"));
            Assert.Equal("t + 1", CollaborationScriptContent.GteTimeScript("t + 1min"));

            // The wrapper splits into language "SESL" and body "a > 1", and ToString rebuilds the
            // same text.
            var content = CollaborationScriptContent.Parsing("{language:SESL}{a > 1}");
            Assert.Equal(("SESL", "a > 1"), (content.Language, content.Body));
            Assert.Equal("{language:SESL}{a > 1}", content.ToString());
        }
    }
}
