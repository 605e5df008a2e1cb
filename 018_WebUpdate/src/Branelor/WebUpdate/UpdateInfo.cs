/*
 * Holds the published versions of one program and answers whether any of them is newer than a
 * reference version, and how urgent the newer ones are. Read fills Versions from Update elements
 * and sorts them in ascending order. The newer-version queries rely on that order: they find the
 * first entry above ReferenceVersion and treat every entry from there on as newer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CaldaNor;

namespace Branelor.WebUpdate
{
	public class UpdateInfo
	{
		#region Properties

		private List< VersionInfo > _Versions;
		public List< VersionInfo > Versions
		{
			get { return _Versions; }
			set
			{
				_Versions = value;
			}
		}

		private SoftwareUrlFile.SoftwareUrls _SoftwareUrls;
		public SoftwareUrlFile.SoftwareUrls SoftwareUrls
		{
			get { return _SoftwareUrls; }
			set { _SoftwareUrls = value; }
		}

		/// <summary>
		/// The last entry is the newest only while Versions is sorted ascending, as Read leaves it.
		/// A list assigned through the setter is used as given.
		/// </summary>
		public VersionInfo NewestVersion
		{
			get
			{
				if ( Versions == null || Versions.Count == 0 )
				{
					return null;
				}

				return Versions.Last();
			}
		}

		private VersionString _ReferenceVersion;
		public VersionString ReferenceVersion
		{
			get { return _ReferenceVersion; }
			set { _ReferenceVersion = value; }
		}

		#endregion

		public UpdateInfo () 
		{
			Versions = new List< VersionInfo >();
			ReferenceVersion = new VersionString( 1, 0, 0, "0" );
		}

		/// <summary>
		/// Falls back to the same default reference version as the parameterless constructor when
		/// the text does not parse.
		/// </summary>
		public UpdateInfo (string currentVersion )
		{
			Versions = new List< VersionInfo >();

			if ( VersionString.TryParse( currentVersion, out VersionString version ).IsOK() )
			{
				ReferenceVersion = version;
			}
			else
			{
				ReferenceVersion = new VersionString( 1, 0, 0, "0" );
			}
		}

		public bool HasNewerVersion()
		{
			int idx = NewerVersionIndex( ReferenceVersion );
			return ( idx > -1 );
		}

		public bool HasNonRegularUpdate()
		{
			List< VersionInfo > versions = GetNewerVersions();
			return ( versions?.Count > 0 ) && versions.Any( x => x.UpdateLevel != VersionInfo.enUpdateLevel.Regular );
		}

		public bool HasCritialUpdate()
		{
			List< VersionInfo > versions = GetNewerVersions();
			return ( versions?.Count > 0 ) && versions.Any( x => x.UpdateLevel == VersionInfo.enUpdateLevel.Critical );
		}

		public bool HasForcedUpdate()
		{
			List< VersionInfo > versions = GetNewerVersions();
			return ( versions?.Count > 0 ) && versions.Any( x => x.UpdateLevel == VersionInfo.enUpdateLevel.ForcedUpdate );
		}

		/// <summary>
		/// A ForcedUpdate entry ends the scan at once. Otherwise Critical wins over Regular, and
		/// when there are no newer versions the result is Regular.
		/// </summary>
		public VersionInfo.enUpdateLevel GetHighestUpdateLevel()
		{
			VersionInfo.enUpdateLevel updateLevel = VersionInfo.enUpdateLevel.Regular;
			foreach (VersionInfo version in GetNewerVersions())
			{
				if ( version.UpdateLevel == VersionInfo.enUpdateLevel.ForcedUpdate )
				{
					return VersionInfo.enUpdateLevel.ForcedUpdate;
				}
				if (version.UpdateLevel == VersionInfo.enUpdateLevel.Critical )
				{
					updateLevel = VersionInfo.enUpdateLevel.Critical;
				}
			}
			return updateLevel;
		}


		/// <summary>
		/// Example: versions 1.0, 1.2 and 2.0 with reference 1.1 give start index 1, so the result
		/// is 1.2 and 2.0. The result is never null; when nothing is newer it is an empty list.
		/// </summary>
		public List< VersionInfo > GetNewerVersions()
		{
			int skipIdx = NewerVersionIndex( ReferenceVersion );
			if ( skipIdx > -1 )
			{
				return Versions.Skip( skipIdx ).ToList();
			}
			return new List< VersionInfo >();
		}

		/// <summary>
		/// Scans linearly and returns the first index whose version is strictly greater, or -1 when
		/// none is. An equal version does not count as newer.
		/// </summary>
		private int NewerVersionIndex( VersionString version )
		{
			int idx = 0;
			while ( idx < Versions.Count )
			{
				if ( Versions[ idx ].Version > version )
				{
					return idx;
				}
				else
				{
					++idx;
				}
			}

			return -1;
		}

		public void Write ( XElement element )
		{
			element.SetAttributeValue( "Count", Versions.Count );

			foreach ( VersionInfo vim in Versions )
			{
				XElement updeInfoImageElement = new XElement( "Update" );

				vim.Write( updeInfoImageElement );

				element.Add( updeInfoImageElement );
			}
		}

		public void Read ( XElement element )
		{
			Versions.Clear();

			foreach ( XElement xImage in element.Elements( "Update" ) )
			{
				VersionInfo image = new VersionInfo();
				image.Read( xImage );
				Versions.Add( image );
			}

			// Sort uses VersionInfo.CompareTo, which orders entries by Version alone.
			Versions.Sort();
		}
	}
}
