/*
 * Keeps one shared, lazily loaded list of commands read from an XML file and runs them against the
 * hardware. Execute loads the file on first use, then runs the commands in order until one fails,
 * with messages added to msg. LoadNewScenario replaces the shared instance from a given file,
 * copies it over the default file and deletes the source. Test writes a sample file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Scanner.Hardware;
using Scanner.Util;

namespace Scanner.Console.Scenario
{
	[XmlRoot("Scenario")]
	public class Scenario
	{
		private static string FILE_NAME = "scenario.xml";
		private static string OUTPUT_FILE_NAME = "scenario_out.txt";
		private static Scenario m_instance = null;

		/// <summary>
		/// Run in list order by Execute; it is public so XmlSerializer can fill it.
		/// </summary>
		public List<ScenarioCommand> m_commands;

		private Scenario()
		{
		}

		/// <summary>
		/// The result goes into the static instance, not into this object. A missing file or any
		/// exception returns false and adds a reason to msg.
		/// </summary>
		private bool LoadFromFile(ref string msg)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(Scenario));
				if (!File.Exists("scenario.xml"))
				{
					msg += "Scenario file does not exist, please load a file.";
					return false;
				}

				TextReader reader = new StreamReader(FILE_NAME);
				m_instance = (Scenario)serializer.Deserialize(reader);

				reader.Close();

				return true;
			}
			catch (Exception x)
			{
				msg += "Error loading file : " + x.Message;
				return false;
			}
		}

		public static void Execute(HardwareAbstractionInterface hardware, out string msg)
		{
			msg = "";
			if (m_instance == null)
			{
				m_instance = new Scenario();
				if (!m_instance.LoadFromFile(ref msg))
				{
					// Clearing the failed instance makes the next Execute try loading again.
					m_instance = null;
					return;
				}
			}

			foreach (ScenarioCommand command in m_instance.m_commands)
			{
				// The first command that returns false stops the run, and later commands are
				// skipped.
				if (!command.Execute(hardware, ref msg))
				{
					break;
				}
			}
		}

		public static bool LoadNewScenario(string path, out string msg)
		{
			msg = "";
			try
			{
				Scenario newScenario = null;
				XmlSerializer serializer = new XmlSerializer(typeof(Scenario));
				using (Stream stream = File.Open(path, FileMode.Open))
				{
					newScenario = (Scenario)serializer.Deserialize(stream);
				}

				if (newScenario != null)
				{
					m_instance = newScenario;
					// Overwriting the default file lets a later first-time load read this
					// scenario.
					File.Copy(path, FILE_NAME, true);
					return true;
				}
			}
			catch (Exception x)
			{
				msg += "Error loading scenario: " + x.Message;
			}
			finally
			{
				// The source file is deleted whether the load worked or not.
				File.Delete(path);
			}

			return false;
		}

		public static void Test()
		{
			m_instance = new Scenario();
			m_instance.m_commands = new List<ScenarioCommand>();

			SelectCcPanel command = new SelectCcPanel();
			command.port = 0;

			m_instance.m_commands.Add(command);

			SelectPpPanel command2 = new SelectPpPanel();
			command.port = 0;

			m_instance.m_commands.Add(command2);

			XmlSerializer serializer = new XmlSerializer(typeof(Scenario));
			XmlTextWriter writer = new XmlTextWriter(Configuration.InstallDir + "\\" + FILE_NAME, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			serializer.Serialize(writer, m_instance);
			writer.Flush();
			writer.Close();
		}


	}
}
