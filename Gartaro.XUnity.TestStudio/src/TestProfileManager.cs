/*
 * Stores per-solution test profiles and the test tree expansion state in an XML file next to the
 * solution file. SolutionTestConfiguration serializes itself by hand: it writes each named
 * selection and the expansion state as raw XML inside a profileData element and reads the same
 * layout back. TestProfileManager saves and loads that object with one cached XmlSerializer.
 * ImportProfile moves older state kept in solution globals into the file and then clears those
 * globals.
 */
using System;
using EnvDTE;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;

using Gartaro.XUnity.TestStudioUI;

namespace Gartaro.XUnity.TestStudio
{
	/// <summary>
	/// Holds the element names and namespace shared by WriteXml and ReadXml. Changing one breaks
	/// the reading of files already written.
	/// </summary>
	internal sealed class TestProfileXmlLiterals
	{
		public const string Namespace = @"http://schemas.example/teststudio";
		
		internal sealed class ElementNames
		{
			public const string ProfileData = "profileData";
			public const string ProfileCollection = "profileCollection";
			public const string ProfileEntry = "profileEntry";
			public const string Name = "name";
			public const string Selection = "selection";
			public const string ExpansionState = "expansionState";
			
			private ElementNames(){}
		}
		
		private TestProfileXmlLiterals()
		{}
	}
	
	public class SolutionTestConfiguration : IXmlSerializable
	{
		TestProfileCollection _profiles;
		string _treeExpansionStatus;

		public SolutionTestConfiguration()
		{
			// Starts with no profiles and an empty expansion state, which WriteXml emits as an
			// empty expansionState element.
			_profiles = new TestProfileCollection();
			_treeExpansionStatus = string.Empty;
		}
		
		public SolutionTestConfiguration(string expansionStatus)
		{
			_profiles = new TestProfileCollection();
			_treeExpansionStatus = expansionStatus;
		}
		
		public TestProfileCollection Profiles
		{
			get {return _profiles;}
			
			//
			// prevent from accidental modifications to underlying members 
			// of the profiles collection (effectively, a read-only property or read-only collection)
			// The only valid operation is to replace the whole collection with a new one.
			//
			set { throw new NotSupportedException();}
		}
		
		public string TreeExpansionStatus
		{
			get{return _treeExpansionStatus;}
			set{_treeExpansionStatus = value;}
		}

		#region IXmlSerializable Members
		private const string SCHEMA_RESOURCE_NAME = "Gartaro.XUnity.TestStudio.TestProfiles.xsd";

		#region Private Members
		private static XmlSchema _serializationSchema = null;
		/// <summary>
		/// Loaded once from the embedded schema resource and then shared by all instances.
		/// </summary>
		private static XmlSchema SerializationSchema
		{
			get
			{
				if(null == _serializationSchema)
				{
					Assembly execAssembly = Assembly.GetExecutingAssembly();
					Stream schemaStream = execAssembly.GetManifestResourceStream(SCHEMA_RESOURCE_NAME);
					_serializationSchema = XmlSchema.Read(schemaStream, null);
					schemaStream.Close();
				}
				return _serializationSchema;
			}
		}
		#endregion

		XmlSchema IXmlSerializable.GetSchema()
		{
			return SerializationSchema;
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// Writes profileData, then profileCollection with one profileEntry per profile
			// (holding name, then selection), then expansionState. ReadXml expects exactly this
			// order.
			writer.WriteStartElement(TestProfileXmlLiterals.ElementNames.ProfileData, TestProfileXmlLiterals.Namespace);
			writer.WriteStartElement(TestProfileXmlLiterals.ElementNames.ProfileCollection);
			
			IDictionaryEnumerator profileEnumerator = _profiles.GetEnumerator();
			while(profileEnumerator.MoveNext())
			{
				DictionaryEntry currentEntry = (DictionaryEntry)profileEnumerator.Current;
				writer.WriteStartElement(TestProfileXmlLiterals.ElementNames.ProfileEntry);
				writer.WriteElementString(TestProfileXmlLiterals.ElementNames.Name, currentEntry.Key.ToString());
				
				SolutionTestSelection profile = (SolutionTestSelection)currentEntry.Value;
				
				writer.WriteStartElement(TestProfileXmlLiterals.ElementNames.Selection);						
				// State is written unescaped as markup, so it must already be well-formed XML for
				// the file to read back.
				writer.WriteRaw(profile.State);
				writer.WriteEndElement();
				
				writer.WriteEndElement();
			}
			
			writer.WriteEndElement();
			
			writer.WriteStartElement(TestProfileXmlLiterals.ElementNames.ExpansionState);
			writer.WriteRaw(_treeExpansionStatus);
			
			//insert common ending tags
			writer.WriteEndElement();
			
			writer.WriteEndElement();
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{					
			_profiles = new TestProfileCollection();

			// Steps past the element the serializer positioned the reader on, onto profileData.
			reader.Read();
			reader.ReadStartElement(TestProfileXmlLiterals.ElementNames.ProfileData, TestProfileXmlLiterals.Namespace);
			// An empty collection is written as one empty element, with no end tag to read.
			bool emptyCollection = reader.IsEmptyElement;
			reader.ReadStartElement(TestProfileXmlLiterals.ElementNames.ProfileCollection);
			
			// Reads profile entries until the end of the collection element.
			while(!emptyCollection && XmlNodeType.EndElement != reader.NodeType)
			{							
				reader.ReadStartElement(TestProfileXmlLiterals.ElementNames.ProfileEntry);
					
				string profileName = reader.ReadElementString(TestProfileXmlLiterals.ElementNames.Name);

				// Reads the selection element's content as raw markup, matching what WriteRaw
				// wrote, and moves past it.
				string profileData = reader.ReadInnerXml();
				SolutionTestSelection profileDataHolder = new SolutionTestSelection();
				profileDataHolder.State = profileData;
				
				_profiles.Add(profileName, profileDataHolder);
				// Closes profileEntry. The loop stops at the end tag of profileCollection.
				reader.ReadEndElement();
			}
			
			if(!emptyCollection)
			{
				reader.ReadEndElement();
			}
			
			
			// Expansion state comes back as raw inner markup. The ReadEndElement after it closes
			// profileData.
			_treeExpansionStatus = reader.ReadInnerXml();
			reader.ReadEndElement();
		}
		#endregion
	}
	
	public sealed class TestProfileManager
	{
		/// <summary>
		/// Key under which ImportProfile stores the selection taken from the old solution global.
		/// </summary>
		public const string DefaultProfileName = @"@default";
		internal const string SelectionStateVar = @"SelectionState";
		internal const string ExpansionStateVar = @"ExpansionState";
		private const string TEST_CONFIGURATION_FILE_EXT = @"testconfig";
		private static XmlSerializer _serializer = null;
		

		public static void SaveConfiguration(Solution solution, SolutionTestConfiguration config)
		{
			string configFileName = GetConfigurationFileName(solution);
			// Overwrites any existing file and writes ASCII text.
			StreamWriter writer = new StreamWriter(configFileName, false, System.Text.Encoding.ASCII);
			
			try
			{
				Serializer.Serialize(writer, config);
			}
			finally
			{
				writer.Close();
			}
		}
		
		public static bool IsConfigurationAvailable(Solution solution)
		{
			return File.Exists(GetConfigurationFileName(solution));
		}

		public static SolutionTestConfiguration LoadConfiguration(Solution solution)
		{
			string configFileName = GetConfigurationFileName(solution);
			// Throws if the file is missing. ImportProfile checks IsConfigurationAvailable before
			// calling this.
			StreamReader reader = new StreamReader(configFileName, System.Text.Encoding.ASCII);
			
			try
			{
				return (SolutionTestConfiguration)Serializer.Deserialize(reader);
			}
			finally
			{
				reader.Close();
			}
		}
		
		/// <summary>
		/// Merges state from solution globals into the configuration file. An existing file is
		/// loaded first. A non-empty selection global adds or replaces the default profile, and a
		/// non-empty expansion global replaces the expansion state. Missing or empty globals leave
		/// the file's values unchanged.
		/// </summary>
		public static void ImportProfile(Solution solution)
		{
			SolutionTestConfiguration config = null;
			if(IsConfigurationAvailable(solution))
			{
				config = LoadConfiguration(solution);
			}
			else
			{
				config = new SolutionTestConfiguration();
			}
			
			Globals devGlobals = solution.Globals;
			SolutionTestSelection profile = null;
			TreeExpansionStatus expansionStatus = null;
			
			if(devGlobals.VariableExists[SelectionStateVar])
			{
				string rawProfileData = devGlobals[SelectionStateVar].ToString();
				if(rawProfileData.Length>0)
				{
					profile = new SolutionTestSelection();
					profile.State = rawProfileData;
				}
			}
			
			if(devGlobals.VariableExists[ExpansionStateVar])
			{
				string rawExpansionState = devGlobals[ExpansionStateVar].ToString();
				if(rawExpansionState.Length>0)
				{
					expansionStatus = new TreeExpansionStatus();
					expansionStatus.State = rawExpansionState;
				}
			}

			if(null != profile)
			{
				if(!config.Profiles.Contains(DefaultProfileName))
				{
					config.Profiles.Add(DefaultProfileName, profile);
				}
				else
				{
					config.Profiles[DefaultProfileName] = profile;
				}
			}
			
			if(null != expansionStatus)
			{
				config.TreeExpansionStatus = expansionStatus.State;
			}

			// Saving first means the globals are cleared only after the file is written. An
			// exception here leaves them intact.
			SaveConfiguration(solution, config);
			DiscardOldProfile(solution);
		}
		
		public static void DiscardOldProfile(Solution solution)
		{
			Globals devGlobals = solution.Globals;
			
			devGlobals[SelectionStateVar] = string.Empty;
			devGlobals[ExpansionStateVar] = string.Empty;
			
			// Stops the IDE from writing these variables back into the solution file.
			devGlobals.VariablePersists[SelectionStateVar] = false;
			devGlobals.VariablePersists[ExpansionStateVar] = false;
			
			//
			// Force details of the solution be saved
			//
			solution.Saved = false;
		}

		private static string GetConfigurationFileName(Solution solution)
		{
			// Replaces the solution file's extension, so App.sln becomes App.testconfig in the
			// same folder.
			return Path.ChangeExtension(solution.FileName, TEST_CONFIGURATION_FILE_EXT);
		}
		
		private static XmlSerializer Serializer
		{
			get
			{
				// Built on first use and reused, since building an XmlSerializer for a type is
				// costly.
				if(null == _serializer)
				{
					_serializer = new XmlSerializer(typeof(SolutionTestConfiguration));
				}
				return _serializer;
			}
		}
	}
	
	//
	// A simple collection, that allows to keep targets to run/not to run tests on
	// as well as their fixture selection state
	//
	public class TestProfileCollection : DictionaryBase
	{
		public TestProfileCollection()
			:base()
		{}
		
		public void Add(string name, SolutionTestSelection testSelection)
		{
			// Hashtable.Add throws ArgumentException for a name already present; use the indexer
			// to replace an entry.
			InnerHashtable.Add(name, testSelection);
		}
		
		public SolutionTestSelection this[string name]
		{
			// A missing name yields null. The setter adds or replaces.
			get{return InnerHashtable[name] as SolutionTestSelection;}
			set{InnerHashtable[name] = value;}
		}
		
		public bool Contains(string name)
		{
			return InnerHashtable.Contains(name);
		}
	}
}
