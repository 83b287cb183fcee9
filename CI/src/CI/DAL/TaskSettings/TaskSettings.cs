using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace CI.DAL.TaskSettings
{
	/// <summary>
	/// Parses the BuildTask.settings string and converts it into an
	/// object which can be easily manipulated by client code.
	/// Used to exchange and persist build task settings with the database.
	/// When choosing a store, use the convertion methods below instead
	/// of depending on the internal store representation which may
	/// change.
	/// </summary>
	[DataContract]
	public abstract class TaskSettings
	{
		/// <summary>
		/// Derived classes hide this with their own value; a TaskSettings reference always reads
		/// Custom.
		/// </summary>
		public const BuildTaskTypeEnum type = BuildTaskTypeEnum.Custom;	// abstract

		public static T Parse<T>(string settings) where T : TaskSettings
		{
			// A task with no stored settings gets a new instance with default field values.
			if (string.IsNullOrEmpty(settings))
				return Activator.CreateInstance<T>();

			XmlSerializer serializer = new XmlSerializer(typeof(T));
			
			using(StringReader sr = new StringReader(settings))
			using(XmlTextReader reader = new XmlTextReader(sr))
			{
				// External resources and DTDs in the stored string are not processed while
				// reading.
				reader.XmlResolver = null;
				reader.DtdProcessing = DtdProcessing.Ignore;
				T t = null;
				// If the root element does not match T, null is returned instead of throwing, so
				// callers must check for null.
				if (serializer.CanDeserialize(reader))
					t = (T) serializer.Deserialize(reader);
				return t;
			}
		}

		public string ToString<T>(object o) where T : TaskSettings
		{
			// The generic type fixes the root element name, so an object must be written with its
			// own type to read back.
			XmlSerializer serializer = new XmlSerializer(typeof(T));

			using(StringWriter sw = new StringWriter())
			{
				using(XmlTextWriter xmlTextWriter = new XmlTextWriter(sw))
				{
					// Output has no indentation or line breaks.
					xmlTextWriter.Formatting = Formatting.None;
					serializer.Serialize(xmlTextWriter, o);
				}

				// The writer is disposed before the string is taken, so all output is already in
				// the StringWriter.
				sw.Flush();
				return sw.ToString();
			}
		}

		public static TaskSettings Parse(BuildTaskTypeEnum taskType, string settings)
		{
			TaskSettings taskSetting = null;

			// Unlisted task types fall to the default case and return null, as do stored strings
			// that do not match the type.
			switch (taskType)
			{
				case BuildTaskTypeEnum.VS2003:
					taskSetting = VS2003Settings.Parse(settings);
					break;
				case BuildTaskTypeEnum.VS2005:
					taskSetting = VS2005Settings.Parse(settings);
					break;
                case BuildTaskTypeEnum.VS2008:
                    taskSetting = VS2008Settings.Parse(settings);
                    break;
				case BuildTaskTypeEnum.AspNet2_0:
					taskSetting = AspNet2_0Settings.Parse(settings);
					break;
				case BuildTaskTypeEnum.StaticData:
					taskSetting = StaticDataSettings.Parse(settings);
					break;
				case BuildTaskTypeEnum.Custom:
					taskSetting = CustomSettings.Parse(settings);
					break;
				case BuildTaskTypeEnum.NUnit:
					taskSetting = NUnitSettings.Parse(settings);
					break;
				case BuildTaskTypeEnum.MSTest:
					taskSetting = MSTestSettings.Parse(settings);
					break;
				default:
					break;
			}

			return taskSetting;
		}
	}
}
