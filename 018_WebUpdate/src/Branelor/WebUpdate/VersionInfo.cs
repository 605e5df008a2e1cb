/*
 * Describes one published version: its number, update level, release notes, an optional message
 * and an optional setup file location. Its XML read and write mirror each other. CompareTo orders
 * instances by version number, so lists of them can be sorted.
 */
using System;
using System.Xml.Linq;
using CaldaNor;

namespace Branelor.WebUpdate
{
	public class VersionInfo : IComparable
	{
		public enum enUpdateLevel
		{
			Regular,
			Critical,
			ForcedUpdate
		}

		#region Properties

		private VersionString _Version;
		public VersionString Version
		{
			get { return _Version; }
			set { _Version = value; }
		}

		private string _ReleaseNotes;
		public string ReleaseNotes
		{
			get { return _ReleaseNotes; }
			set { _ReleaseNotes = value; }
		}

		private string _CustomMessage;
		public string CustomMessage
		{
			get { return _CustomMessage; }
			set { _CustomMessage = value; }
		}

		private enUpdateLevel _UpdateLevel;
		public enUpdateLevel UpdateLevel
		{
			get { return _UpdateLevel; }
			set { _UpdateLevel = value; }
		}

		private Uri _SetupFile;
		public Uri SetupFile
		{
			get { return _SetupFile; }
			set { _SetupFile = value; }
		}

		#endregion

		public VersionInfo ()
		{
		}

		public void Write ( XElement element )
		{
			element.Add( new XElement( "Version", Version.ToString() ) );
			element.Add( new XElement( "UpdateLevel", UpdateLevel.ToString() ) );

			XElement xReleaseNotes = new XElement( "ReleaseNotes" );
			// Release notes are stored in CDATA with CRLF line breaks written as "<br>", so
			// "A\r\nB" becomes "A<br>B", and ReadCData turns them back. A lone "\n" is stored
			// unchanged.
			xReleaseNotes.Add( new XCData( ( ReleaseNotes ?? string.Empty ).Replace( "\r\n", "<br>" ) ) );
			element.Add( xReleaseNotes );

			if ( !string.IsNullOrEmpty( CustomMessage ) )
			{
				element.Add( new XElement( "CustomMessage", CustomMessage ) );
			}

			if ( SetupFile != null )
			{
				element.Add( new XElement( "SetupFile", SetupFile.AbsoluteUri ) );
			}
		}

		/// <summary>
		/// Each element is optional, and a missing one leaves its property as it was. An unknown
		/// UpdateLevel name makes Enum.Parse throw.
		/// </summary>
		public void Read ( XElement element )
		{
			XElement xElement = element.Element( "Version" );
			if ( xElement != null )
			{
				Version = VersionString.Parse( xElement.Value );
			}

			xElement = element.Element( "UpdateLevel" );
			if ( xElement != null )
			{
				UpdateLevel = ( enUpdateLevel )Enum.Parse( typeof( enUpdateLevel ), xElement.Value );
			}

			xElement = element.Element( "ReleaseNotes" );
			if ( xElement != null )
			{
				ReleaseNotes = ReadCData( xElement );
			}

			xElement = element.Element( "CustomMessage" );
			if ( xElement != null )
			{
				CustomMessage = xElement.Value;
			}

			xElement = element.Element( "SetupFile" );
			if ( xElement != null )
			{
				SetupFile = new Uri( xElement.Value );
			}
		}

		/// <summary>
		/// Only the first child node is checked. If it is CDATA, the "&lt;br&gt;" markers become
		/// CRLF again. Otherwise the plain element text is returned without conversion, and an
		/// element with no child nodes gives "".
		/// </summary>
		private string ReadCData ( XElement element )
		{
			if ( element.FirstNode == null )
			{
				return "";
			}

			XCData cdata = element.FirstNode as XCData;
			if ( cdata != null )
			{
				return cdata.Value.Replace( "<br>", "\r\n" );
			}

			return element.Value;
		}

		/// <summary>
		/// A null argument sorts before this instance, and any object that is not a VersionInfo
		/// throws. Release notes, update level and setup file play no part in the order.
		/// </summary>
		public int CompareTo ( object obj )
		{
			if ( obj == null )
			{
				return 1;
			}

			VersionInfo other = obj as VersionInfo;
			if ( other != null )
			{
				return Version.CompareTo( other.Version );
			}

			throw new ArgumentException( "Object is not a VersionInfo" );
		}
	}
}
