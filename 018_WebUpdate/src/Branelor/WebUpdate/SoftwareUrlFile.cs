/*
 * Maps each supported program to a display name, and keeps an update-info address and a website
 * address for each program, loaded from and saved to XML. SoftwareName converts between enum
 * values and display strings through a two-way table that its static constructor builds once.
 * SoftwareUrlFile holds a dictionary keyed by that enum. ReadFromFile and ReadFromString clear it
 * and refill it from a Root > SoftwareUrlSettings > SoftwareUrls tree, and Write produces that
 * same tree, storing enum identifiers rather than display names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Branelor.WebUpdate
{
	public static class SoftwareName
	{
		public enum enSoftwareName
		{
			Test,
			BetaScreenAnalyzer,
			BetaScreenExperimenter,
			Cardio2D,
			Cardio2DPlus,
			CmosMeaControl,
			CmosMeaTools,
			HiClamp,
			MultiChannelAnalyzer,
			MultiChannelDataManager,
			MultiChannelExperimenter,
			MultiChannelVideoControl,
			MultiwellAnalyzer,
			MultiwellScreen,
			PatchServer,
			W2100Config,
			WarnerValveControl
		}

		/// <summary>
		/// Two-way table between enum values and display text, so Get can look up in one direction
		/// and Parse in the other.
		/// </summary>
		static CaldaNor.BiDirectionalDictionary< enSoftwareName, string > _Names;
	
		static SoftwareName ()
		{
			_Names = new CaldaNor.BiDirectionalDictionary< enSoftwareName, string >();
			_Names.Add( enSoftwareName.Test, "Test" );
			_Names.Add( enSoftwareName.BetaScreenAnalyzer, "Beta-Screen - Analyzer" );
			_Names.Add( enSoftwareName.BetaScreenExperimenter, "Beta-Screen - Experimenter" );
			_Names.Add( enSoftwareName.Cardio2D, "Cardio2D" );
			_Names.Add( enSoftwareName.Cardio2DPlus, "Cardio2D+" );
			_Names.Add( enSoftwareName.CmosMeaControl, "CMOS-MEA-Control" );
			_Names.Add( enSoftwareName.CmosMeaTools, "CMOS-MEA-Tools" );
			_Names.Add( enSoftwareName.HiClamp, "HiClamp" );
			_Names.Add( enSoftwareName.MultiChannelAnalyzer, "Multi-Channel - Analyzer" );
			_Names.Add( enSoftwareName.MultiChannelDataManager, "Multi-Channel - Data-Manager" );
			_Names.Add( enSoftwareName.MultiChannelExperimenter, "Multi-Channel - Experimenter" );
			_Names.Add( enSoftwareName.MultiChannelVideoControl, "Multi-Channel - VideoControl" );
			_Names.Add( enSoftwareName.MultiwellAnalyzer, "Multiwell - Analyzer" );
			_Names.Add( enSoftwareName.MultiwellScreen, "Multiwell - Screen" );
			_Names.Add( enSoftwareName.PatchServer, "Patch - Server" );
			_Names.Add( enSoftwareName.W2100Config, "W2100-Config" );
			_Names.Add( enSoftwareName.WarnerValveControl, "WarnerValveControl" );
		}

		/// <summary>
		/// Falls back to the enum identifier when a value has no entry in the table, for example a
		/// member added to the enum but not to the static constructor.
		/// </summary>
		public static string Get( enSoftwareName name )
		{
			if ( _Names.TryGetValue( name, out string softwareName ) )
			{
				return softwareName;
			}

			return name.ToString();
		}

		/// <summary>
		/// Tries the display text first, then the enum identifier through Enum.TryParse, so
		/// "Cardio2D+" and "Cardio2DPlus" both give Cardio2DPlus. Enum.TryParse also accepts
		/// numeric text, so "3" gives Cardio2D. Matching is case-sensitive, and text that fits
		/// neither way throws ArgumentException.
		/// </summary>
		public static enSoftwareName Parse( string name )
		{
			if ( _Names.TryGetKey( name, out enSoftwareName softwareName ))
			{
				return softwareName;
			}

			if ( Enum.TryParse< enSoftwareName >( name, out softwareName ))
			{
				return softwareName;
			}

			throw new ArgumentException( name + " is no value of Definitions.SoftwareName" );
		}
	}

	public class SoftwareUrlFile
	{
		#region Properties

		/// <summary>
		/// Keyed by program, so each program has at most one pair of addresses. It is readonly, so
		/// each read clears and refills this same instance.
		/// </summary>
		readonly Dictionary< SoftwareName.enSoftwareName, SoftwareUrls > _Urls;
		public Dictionary< SoftwareName.enSoftwareName, SoftwareUrls > Urls
		{
			get { return _Urls; }
		}

		#endregion

		public class SoftwareUrls
		{
			private Uri _UpdateInfo;
			public Uri UpdateInfo
			{
				get { return _UpdateInfo; }
				set { _UpdateInfo = value; }
			}

			private Uri _Website;
			public Uri Website
			{
				get { return _Website; }
				set { _Website = value; }
			}
		}

		public SoftwareUrlFile ()
		{
			_Urls = new Dictionary< SoftwareName.enSoftwareName, SoftwareUrls >();
		}

		/// <summary>
		/// Clears the entries before parsing, so entries read earlier are lost even if this read
		/// fails part way through.
		/// </summary>
		public void ReadFromFile( string fileName )
		{
			Urls.Clear();

			using ( XmlReader reader = XmlReader.Create( fileName ) )
			{
				var xmlFile = XElement.Load( reader );

				var xSoftwareUrlSettings = xmlFile.Element( "SoftwareUrlSettings" );

				var xSoftwareUrls = xSoftwareUrlSettings.Elements( "SoftwareUrls" );

				foreach ( var xSoftwareUrl in xSoftwareUrls )
				{
					SoftwareName.enSoftwareName softwareName;
					// The name is parsed as an enum identifier, the form that Write stores, not as
					// a display name. Entries whose name does not parse are skipped without error.
					if ( !Enum.TryParse< SoftwareName.enSoftwareName >( xSoftwareUrl.Element( "SoftwareName" ).Value, out softwareName ) )
						continue;

					// A missing UpdateInfo or Website element makes .Value throw
					// NullReferenceException, and text that is not an absolute URI makes the Uri
					// constructor throw.
					var updateInfo = xSoftwareUrl.Element( "UpdateInfo" ).Value;
					var website = xSoftwareUrl.Element( "Website" ).Value;
					
					var url = new SoftwareUrls();
					url.UpdateInfo = new Uri( updateInfo );
					url.Website = new Uri( website );

					// Dictionary.Add throws ArgumentException when the same program appears twice
					// in the file.
					Urls.Add( softwareName, url );
				}
			}
		}

		/// <summary>
		/// Same parsing as ReadFromFile, but it reads XML text held in memory instead of a file.
		/// </summary>
		public void ReadFromString( string fileContents )
		{
			Urls.Clear();

			using ( StringReader reader = new StringReader( fileContents ) )
			{
				var xmlFile = XElement.Load( reader );

				var xSoftwareUrlSettings = xmlFile.Element( "SoftwareUrlSettings" );

				var xSoftwareUrls = xSoftwareUrlSettings.Elements( "SoftwareUrls" );

				foreach ( var xSoftwareUrl in xSoftwareUrls )
				{
					SoftwareName.enSoftwareName softwareName;
					if ( !Enum.TryParse< SoftwareName.enSoftwareName >( xSoftwareUrl.Element( "SoftwareName" ).Value, out softwareName ) )
						continue;

					var updateInfo = xSoftwareUrl.Element( "UpdateInfo" ).Value;
					var website = xSoftwareUrl.Element( "Website" ).Value;
					
					var url = new SoftwareUrls();
					url.UpdateInfo = new Uri( updateInfo );
					url.Website = new Uri( website );

					Urls.Add( softwareName, url );
				}
			}
		}

		public void Write( string fileName )
		{
			//
			// Create the XML Tree
			//
			XElement rootElement = new XElement( "Root" );

			var xDoc = new XDocument(
				new XDeclaration( "1.0", "utf-8", "yes" ),
				rootElement );

			XElement xSoftwareUrlSettings = new XElement( "SoftwareUrlSettings" );
			// The Count attribute is written out, but neither read method looks at it.
			xSoftwareUrlSettings.SetAttributeValue( "Count", Urls.Count );

			foreach ( var url in Urls )
			{
				XElement xSoftwareUrl = new XElement( "SoftwareUrls" );
				xSoftwareUrl.Add( new XElement( "SoftwareName", url.Key.ToString() ) );
				// AbsoluteUri gives the full escaped form, which the Uri constructor in the read
				// methods accepts back.
				xSoftwareUrl.Add( new XElement( "UpdateInfo", url.Value.UpdateInfo.AbsoluteUri ) );
				xSoftwareUrl.Add( new XElement( "Website", url.Value.Website.AbsoluteUri ) );

				xSoftwareUrlSettings.Add( xSoftwareUrl );
			}

			rootElement.Add( xSoftwareUrlSettings );


			//
			// Write the XML Tree to file:
			//
			var settings = new XmlWriterSettings();
			settings.Indent = true;
			// XmlWriter.Create with a file name creates or overwrites that file, and disposing the
			// writer closes it.
			using ( XmlWriter writer = XmlWriter.Create( fileName, settings ) )
			{
				xDoc.WriteTo( writer );
				writer.Flush();
			}
		}
	}
}
