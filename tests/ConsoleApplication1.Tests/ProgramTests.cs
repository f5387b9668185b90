/*
 * Tests a converter that reads the Pump.xmi state machine in a folder and writes Pump.xml beside
 * it. Each test copies the xmi into a fresh temp folder, runs the program's entry point with the
 * folder as argument, and checks the console text or the written xml. Expected holds the whole xml
 * with {0} for its own path, filled by string.Format. Comparisons turn CRLF into LF first, so they
 * hold whatever line endings the program or this file use.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace ConsoleApplication1.Tests
{
	/* runs the program through its entry point, as a user does; one class, since the tests share the console */
	public class ProgramTests
	{
		/// <summary>
		/// {0} is the full path of the written xml; the file has no other braces, so string.Format
		/// leaves the rest as it is.
		/// </summary>
		private const string Expected =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<hsm_service name=""Pump"" path=""{0}"">
<state name=""Main"">
<callbacks> <entry /> </callbacks>
<default_fct> <all /> </default_fct>
<state name=""Idle"" Initial=""True"">
<callbacks> <entry /> <exit /> </callbacks>
<default_fct> <cmd /> </default_fct>
</state>
<state name=""Running"">
<callbacks> <entry /> <active /> </callbacks>
<default_fct> <event /> </default_fct>
<state name=""Slow"" Initial=""True"">
<callbacks> <active /> </callbacks>
<default_fct> <timer /> </default_fct>
</state>
<state name=""Fast"">
<callbacks> <active /> <exit /> </callbacks>
<default_fct> <stdcmd /> <cmd /> </default_fct>
<state name=""Boost"">
<callbacks> <entry /> </callbacks>
<default_fct> <abort /> </default_fct>
<state name=""Peak"">
<callbacks> <active /> </callbacks>
<default_fct> <resp /> </default_fct>
</state>
</state>
</state>
</state>
<state name=""Error"" Dynamic=""True"">
<callbacks> <entry /> </callbacks>
<default_fct> <reset /> </default_fct>
</state>
</state>
</hsm_service>
";

		private static string Run(params string[] args)
		{
			// Console.Out is process-wide, so it is saved here and restored in finally, even when
			// the entry point throws.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// args goes inside an object[] because the entry point takes the whole string[] as
				// its one parameter.
				Assembly.Load("ConsoleApplication1").EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		/*a new folder holding a copy of the example*/
		private static string ExampleFolder()
		{
			// the "N" format gives 32 hex digits with no dashes, so each call gets its own folder;
			// the folders are not deleted.
			string folder = Path.Combine(Path.GetTempPath(), "xmitoxml-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// Pump.xmi must sit in the test output directory.
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Pump.xmi"), Path.Combine(folder, "Pump.xmi"));
			return folder;
		}

		[Fact]
		public void ConvertsTheExampleBesideTheXmi()
		{
			string folder = ExampleFolder();
			string xml = Path.Combine(folder, "Pump.xml");

			string output = Run(folder);

			Assert.StartsWith("StarUML state machine xmi to Northwind state machine xml", output);
			Assert.EndsWith("Add header..." + Environment.NewLine + "FINISH!!!" + Environment.NewLine, output);
			Assert.Equal(string.Format(Expected, xml).Replace("\r\n", "\n"), File.ReadAllText(xml).Replace("\r\n", "\n"));
		}

		[Fact]
		public async Task ConvertsACompositeStateWithManySubstatesInTime()
		{
			string folder = ExampleFolder();
			string xmi = Path.Combine(folder, "Pump.xmi");
			// builds Step60 to Step89, 30 substates, each with a transition of the same number and
			// a cmd stereotype on that transition.
			string substates = "<UML:CompositeState.subvertex>\n";
			string stereotypes = "";
			for (int n = 60; n < 90; n++)
			{
				substates += "<UML:CompositeState xmi.id=\"UMLCompositeState." + n + "\" name=\"Step" + n + "\" visibility=\"public\" isSpecification=\"false\" container=\"UMLCompositeState.16\" outgoing=\"UMLTransition." + n + "\" incoming=\"UMLTransition." + n + "\" isConcurrent=\"false\">\n<UML:State.entry>\n</UML:State.entry>\n</UML:CompositeState>\n";
				stereotypes += "<UML:Stereotype xmi.id=\"UMLStereotype." + n + "\" name=\"cmd\" extendedElement=\"UMLTransition." + n + "\"/>\n";
			}
			/*Error, beside the composite state Running, gets the substates*/
			string report = "name=\"report\" visibility=\"public\" isSpecification=\"false\" isAsynchronous=\"false\"/>\n</UML:State.entry>\n";
			// normalizing first lets the LF-only search string match, and the substates go right
			// after Error's entry block.
			string text = File.ReadAllText(xmi).Replace("\r\n", "\n").Replace(report, report + substates + "</UML:CompositeState.subvertex>\n");
			File.WriteAllText(xmi, text.Replace("</UML:Namespace.ownedElement>", stereotypes + "</UML:Namespace.ownedElement>"));

			/*each substate once, the last one closed inside Error*/
			Task run = Task.Run(() => Run(folder));
			// if the run takes over 30 seconds the delay wins and Assert.Same fails instead of the
			// test hanging; awaiting run then rethrows any exception.
			Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
			await run;
			string xml = File.ReadAllText(Path.Combine(folder, "Pump.xml")).Replace("\r\n", "\n");
			// splitting on the tag gives one more piece than there are occurrences, so 31 pieces
			// means 30 states.
			Assert.Equal(30, xml.Split("<state name=\"Step").Length - 1);
			// Step89 comes last, then Error, Main and the service close.
			Assert.EndsWith("<state name=\"Step89\">\n<callbacks> <entry /> </callbacks>\n<default_fct> <cmd /> </default_fct>\n</state>\n</state>\n</state>\n</hsm_service>\n", xml);
		}

		[Fact]
		public void RunAgainKeepsTheNamesMarkedWithExclamation()
		{
			string folder = ExampleFolder();
			string xml = Path.Combine(folder, "Pump.xml");
			Run(folder);
			// marks two names with ! and strips every <cmd />; the second run is expected to
			// restore the cmds but keep the marks.
			File.WriteAllText(xml, File.ReadAllText(xml).Replace("\"Slow\"", "\"!Slow\"").Replace("\"Pump\"", "\"!Pump\"").Replace("<cmd />", ""));

			Run(folder);

			/*the service's mark also goes into its path*/
			string expected = string.Format(Expected, Path.Combine(folder, "!Pump.xml"));
			// path stays unchanged here because the quotes around it do not touch "Pump".
			expected = expected.Replace("\"Slow\"", "\"!Slow\"").Replace("\"Pump\"", "\"!Pump\"");
			Assert.Equal(expected.Replace("\r\n", "\n"), File.ReadAllText(xml).Replace("\r\n", "\n"));
		}

		[Fact]
		public void RejectsAWrongArgumentAndWritesNothing()
		{
			string folder = ExampleFolder();
			string missing = Path.Combine(folder, "missing");

			// Trim drops the newline; no argument and two arguments give the same message.
			Assert.Equal("Bitte Parameter \"Pfadname\" eingeben !!!", Run().Trim());
			Assert.Equal("Bitte Parameter \"Pfadname\" eingeben !!!", Run(folder, folder).Trim());
			Assert.Equal("ungültige Pfadname", Run(missing).Trim());
			// the folder still holds only the xmi, and the missing folder was not created.
			Assert.Equal(new[] { Path.Combine(folder, "Pump.xmi") }, Directory.GetFiles(folder));
			Assert.False(Directory.Exists(missing));
		}
	}
}
