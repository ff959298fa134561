using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace RenneBex
{
	/// <summary>
	/// Class SearchOptions defines the search criteria in ShellBrowser.Search.
	/// The FilterList can be set to thos that have the desired attribute values and
	/// and everything that doesn't fit the rest will not be enumerated.
	/// </summary>
	[DebuggerDisplay("RecursiveSearch={RecursiveSearch} Filter={Filter} (Regex is {FilterRegex}) MaxFileSize={MaxFileSize} MinFileSize={MinFileSize} FilesOnly={FilesOnly}")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SearchOptions
	{
		/// <summary>
		/// FilterMatches goes by m_FilterRegex, not m_Filter. The two stop matching each other once
		/// RegexPattern or FilterRegex is set directly.
		/// </summary>
		private long m_MaxFileSize;
		private long m_MinFileSize;
		private DateTimeInterval m_AccessInterval;
		private DateTimeInterval m_LastWriteInterval;
		private bool m_FilesOnly = false;
		private bool m_IncludeHidden = false;
		private bool m_FilterIgnoreCase = true;
		private string m_Filter;
		private Regex m_FilterRegex;
		FilterImpl m_FilterList;
		#region Properties
		/// <summary>
		/// Gets or sets a WIN32_FIND_DATA structure that represents the
		/// file or folder currently processed by ShellBrowser. Needed as a workaround
		/// for the lack of a way to set the current item in a Win32.IFolderFilter.
		/// </summary>
		internal WIN32_FIND_DATA? CurrentItem
		{
			get { return m_FilterList.CurrentItem; }
			set { m_FilterList.CurrentItem = value; }
		}

		/// <summary>
		/// Gets or sets the maximum file size for all queried files in bytes.
		/// If set to zero, the default value long.MaxValue is used.
		/// </summary>
		public long MaxFileSize
		{
			get { return m_MaxFileSize; }
			set { m_MaxFileSize = value; }
		}

		/// <summary>
		/// Gets or sets the minumum file size for all queried files in bytes.
		/// The default value is zero.
		/// </summary>
		public long MinFileSize
		{
			get { return m_MinFileSize; }
			set { m_MinFileSize = value; }
		}

		/// <summary>
		/// Gets or sets if the search should be recursive.
		/// </summary>
		public bool RecursiveSearch
		{
			get { return m_FilterList.RecursiveSearch; }
			set { m_FilterList.RecursiveSearch = value; }
		}

		/// <summary>
		/// Gets an array of filters. If any of those filters is set to true, 
		/// the enumerated file/folder won't have any effect. Since all the 
		/// occurring filters are ANDed.
		/// </summary>
		[Browsable( false )]
		public string[] FilterList
		{
			// ToArray hands out a copy, so callers cannot change the stored list through it.
			get { return m_FilterList.List.ToArray(); }
		}

		/// <summary>
		/// Defines the creation time interval in which the Win32.IFolderFilter
		/// shall find the searched files.
		/// </summary>
		[Browsable( false )]
		public DateTimeInterval CreationInterval
		{
			get { return m_FilterList.CreationInterval; }
			set { m_FilterList.CreationInterval = value; }
		}

		/// <summary>
		/// Defines the last access time interval in which the Win32.IFolderFilter
		/// shall find the searched files.
		/// </summary>
		[Browsable( false )]
		public DateTimeInterval AccessInterval
		{
			get { return m_AccessInterval; }
			set { m_AccessInterval = value; }
		}

		/// <summary>
		/// Defines the last write time interval in which the Win32.IFolderFilter
		/// shall find the searched files.
		/// </summary>
		[Browsable( false )]
		public DateTimeInterval LastWriteInterval
		{
			get { return m_LastWriteInterval; }
			set { m_LastWriteInterval = value; }
		}

		/// <summary>
		/// Gets or sets if the search should include all the files and not setting
		/// any flag to a folder.
		/// </summary>
		[DefaultValue( false ),
		Description( "Set this to true if you want to only include files in your search." ),
		Category( "ShellBrowser" )]
		public bool FilesOnly
		{
			get { return m_FilesOnly; }
			set { m_FilesOnly = value; }
		}

		/// <summary>
		/// Gets or sets a filter for the file objects. Multiple filters are
		/// separated by '|'.
		/// </summary>
		[Description( "Define a filter like *.txt so that only certain files will be enumerated" )]
		[Category( "ShellBrowser" )]
		[DefaultValue( "*" )]
		public string Filter
		{
			get { return m_Filter; }
			set
			{
				m_Filter = value == null ? string.Empty : value;
				// The regex is built with the current FilterIgnoreCase, so a later change of that
				// flag relies on the rebuild in its setter.
				m_FilterRegex = FilterIgnoreCase ? ShellBrowser.Filter2Regex( value ) :
					ShellBrowser.Filter2Regex( value, RegexOptions.None );
			}
		}

		/// <summary>
		/// Returns the regex generated from Filter.
		/// </summary>
		[Browsable( false )]
		public Regex FilterRegex
		{
			get { return m_FilterRegex; }
			set { m_FilterRegex = value; }
		}

		/// <summary>
		/// Set the RegexPattern property to match against a regular expression.
		/// This property is also set if the 'Filter' property is modified.
		/// </summary>
		[Category( "ShellBrowser" ),
		Description( "Set the RegexPattern property to match against a regular expression. This property is also set if the 'Filter' property is modified." )]
		public string RegexPattern
		{
			get { return ( FilterRegex != null ? FilterRegex.ToString() : string.Empty ); }
			set
			{
				// Null or empty removes the regex, and FilterMatches then accepts every name.
				bool setNull = string.IsNullOrEmpty( value );
				FilterRegex = ( setNull
					? null
					: new Regex( value, FilterIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None ) );
				// Filter is cleared because it no longer describes the active regex.
				m_Filter = string.Empty;
			}
		}

		/// <summary>
		/// Per default this property is true, if the Filter property is set to a 
		/// wildcard, the files are filtered case-insensitive. If this property is 
		/// false,the files returned are case sensitive, e.g. setting Filter to 
		/// "*.png" will notreturn any files with extensions like ".PNG".
		/// </summary>
		[DefaultValue( true ),
		Category( "ShellBrowser" ),
		Description( "Per default this property is true, if the Filter property is set to a wildcard, the files are filtered case-insensitive. If this property is false,the files returned are case sensitive, e.g. setting Filter to \"*.png\" will notreturn any files with extensions like \".PNG\"." )]
		public bool FilterIgnoreCase
		{
			get { return m_FilterIgnoreCase; }
			set
			{
				// Returning early keeps an unchanged flag from rebuilding the regex, which would
				// drop one set through RegexPattern.
				if( m_FilterIgnoreCase == value )
					return;
				m_FilterIgnoreCase = value;
				// Reassigning Filter rebuilds FilterRegex with the new case option. After
				// RegexPattern has cleared Filter, the custom regex is rebuilt from its own pattern.
				if( string.IsNullOrEmpty( m_Filter ) && FilterRegex != null )
					RegexPattern = RegexPattern;
				else
					Filter = Filter;
			}
		}

		/// <summary>
		/// Gets or sets if hidden files and folders should be included in the search.
		/// The default value is false.
		/// </summary>
		[DefaultValue( false ),
		Description( "If this is set to true, the search will include hidden files and folders" )]
		public bool IncludeHidden
		{
			get { return m_IncludeHidden; }
			set { m_IncludeHidden = value; }
		}
		#endregion

		/// <summary>
		/// Default constructor,
		/// </summary>
		public SearchOptions()
		{
			m_FilterList.RecursiveSearch = true;
			// By default there is no upper size limit, and MinFileSize stays zero.
			m_MaxFileSize = long.MaxValue;
			m_FilterList.List = new List<string>();
			// Assigning the field skips the Filter setter, so FilterRegex stays null and
			// FilterMatches accepts every name until Filter or RegexPattern is set.
			m_Filter = "*";
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other">SearchOptions SearchOptions object to copy</param>
		public SearchOptions( SearchOptions other ) { Assign( other ); }

		/// <summary>
		/// Makes a copy of the given SearchOptions object.
		/// </summary>
		/// <param name="other">SearchOptions SearchOptions object to copy</param>
		public void Assign( SearchOptions other )
		{
			m_Filter = other.m_Filter;
			m_FilterRegex = other.m_FilterRegex;
			m_FilterIgnoreCase = other.m_FilterIgnoreCase;
			m_MaxFileSize = other.m_MaxFileSize;
			m_MinFileSize = other.m_MinFileSize;
			// DateTimeInterval is a class, so both objects share the same interval instances, and
			// changing Min or Max through one shows in the other.
			m_LastWriteInterval = other.m_LastWriteInterval;
			m_AccessInterval = other.m_AccessInterval;
			m_FilesOnly = other.m_FilesOnly;
			m_FilterList.RecursiveSearch = other.m_FilterList.RecursiveSearch;
			// The filter list is copied into a new List so the two objects' lists change
			// independently.
			m_FilterList.List = new List<string>( other.m_FilterList.List );
			m_FilterList.CreationInterval = other.m_FilterList.CreationInterval as DateTimeInterval;
			m_IncludeHidden = other.m_IncludeHidden;
		}

		/// <summary>
		/// <para>
		/// Checks if the given string matches to the filter pattern. If FilterIgnoreCase is true, 
		/// this method tests case-insensitively.
		/// Note that this method is a bit slower than a simple string comparison since this
		/// method uses a Regex object to check a given pattern.
		/// Warning: The filter pattern "*.jpg" will match: file.jpg, file.jpg.psd or file.jpgps 
		/// since in the latter cases the 'wildcard' character '.' in Regex is a any character 
		/// match. To avoid this the filter "*.FileExtension|" needs to be used instead (notice 
		/// the '|' character), which will match only exact extensions.
		/// </para>
		/// </summary>
		/// <param name="p_ObjectName">Object name (file or folder) to test</param>
		/// <returns>True if the object name matches the pattern, else False.</returns>
		public bool FilterMatches( string p_ObjectName )
		{
            // Regex.Match finds a match anywhere in the name, so an unanchored pattern also hits
            // names that merely contain it. A null regex accepts every name.
            return FilterRegex == null || FilterRegex.Match( p_ObjectName ).Success;
		}
	}
}
