using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// Creates an empty menu item for the Column Menu
	/// </summary>
	class HeaderMenuItem : ToolStripMenuItem
	{
		/// <summary>
		/// The column id is assigned after construction, so the item starts with a default
		/// SHCOLUMNID.
		/// </summary>
		public HeaderMenuItem(string title)
			: base(title)
		{
		}

		SHCOLUMNID m_ShColumnID;
		public SHCOLUMNID ShColumnID
		{
			get
			{
				return m_ShColumnID;
			}
			set
			{
				m_ShColumnID = value;
			}
		}
	}
}
