/*
 * Identifies a shell column by a format GUID plus a property number, held in two public fields of
 * a COM-visible struct. Named static instances cover common columns, grouped by shared format
 * GUIDs. Custom columns all use one private GUID with a number the caller chooses. Equality
 * compares both parts. ToString uses reflection to map a value back to the name of a matching
 * static field, or else prints the raw pair.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex {
#pragma warning disable 1591
	[ComVisible(true)]
	public struct SHCOLUMNID {
		/// <summary>
		/// Format GUIDs shared by the named columns below; each column pairs one of them with a
		/// property number.
		/// </summary>
		private static readonly Guid StorageFormatId = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC");
		private static readonly Guid ShellDetailsFormatId = new Guid("28636AA6-953D-11D2-B5D6-00C04FD918D0");
		private static readonly Guid OwnerFormatId = new Guid("9B174B34-40FF-11D2-A27E-00C04FC30871");
		private static readonly Guid VolumeFormatId = new Guid("9B174B35-40FF-11D2-A27E-00C04FC30871");
		private static readonly Guid SummaryInformationFormatId = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
		private static readonly Guid MusicFormatId = new Guid("56a3372e-ce9c-11d2-9f0e-006097c686f6");
		private static readonly Guid AudioFormatId = new Guid("64440490-4C8B-11D1-8B70-080036B11A03");
		private static readonly Guid MediaFormatId = new Guid("64440492-4C8B-11D1-8B70-080036B11A03");
		private static readonly Guid LinkFormatId = new Guid("b9b4b3fc-2b51-4a42-b5d8-324146afcf25");
		private static readonly Guid ParentFolderFormatId = new Guid("E3E0584C-B788-4A5A-BB20-7F5A44C9ACDD");
		private static readonly Guid CategoryFormatId = new Guid("305ca226-d286-468e-b848-2b2e8e697b74");
		private static readonly Guid CustomFormatId = new Guid("4D91EDC5-E746-417F-8005-102A96A266C2");

		/// <summary>
		/// Static initializers run in text order, so the GUID fields above must stay before these
		/// instances; otherwise the instances would read Guid.Empty.
		/// </summary>
		public static readonly SHCOLUMNID ShellColumnName = new SHCOLUMNID(StorageFormatId, 10);
		public static readonly SHCOLUMNID ShellColumnSize = new SHCOLUMNID(StorageFormatId, 12);
		/// <summary>
		/// Pairs Guid.Empty with 0; IsInvalid compares against this value.
		/// </summary>
		public static readonly SHCOLUMNID ShellColumnInvalid = new SHCOLUMNID(Guid.Empty, 0);

		public static readonly SHCOLUMNID ShellColumnType = new SHCOLUMNID(StorageFormatId, 4);
		public static readonly SHCOLUMNID ShellColumnPerceivedType = new SHCOLUMNID(ShellDetailsFormatId, 9);

		public static readonly SHCOLUMNID ShellColumnWriteTime = new SHCOLUMNID(StorageFormatId, 14);
		public static readonly SHCOLUMNID ShellColumnAttributes = new SHCOLUMNID(StorageFormatId, 13);
		public static readonly SHCOLUMNID ShellColumnCreateTime = new SHCOLUMNID(StorageFormatId, 15);
		public static readonly SHCOLUMNID ShellColumnAccessTime = new SHCOLUMNID(StorageFormatId, 16);

		public static readonly SHCOLUMNID ShellColumnVolumeFullCapacity = new SHCOLUMNID(VolumeFormatId, 3);
		public static readonly SHCOLUMNID ShellColumnVolumeFreeSize = new SHCOLUMNID(VolumeFormatId, 2);
		public static readonly SHCOLUMNID ShellColumnVolumePercentageOccupied = new SHCOLUMNID(VolumeFormatId, 5);
		public static readonly SHCOLUMNID ShellColumnVolumeFilesystem = new SHCOLUMNID(VolumeFormatId, 4);

		public static readonly SHCOLUMNID ShellColumnParentFolder = new SHCOLUMNID(ParentFolderFormatId, 6);
		public static readonly SHCOLUMNID ShellColumnFolderName = new SHCOLUMNID(StorageFormatId, 2);

		public static readonly SHCOLUMNID ShellColumnElementType = new SHCOLUMNID(ShellDetailsFormatId, 11);
		public static readonly SHCOLUMNID ShellColumnNetworkAddress = new SHCOLUMNID(ShellDetailsFormatId, 4);

		public static readonly SHCOLUMNID ShellColumnMediaRating = new SHCOLUMNID(MediaFormatId, 9);

		public static readonly SHCOLUMNID ShellColumnMusicAlbum = new SHCOLUMNID(MusicFormatId, 4);
		public static readonly SHCOLUMNID ShellColumnMusicYear = new SHCOLUMNID(MusicFormatId, 5);
		public static readonly SHCOLUMNID ShellColumnMusicGenre = new SHCOLUMNID(MusicFormatId, 11);
		public static readonly SHCOLUMNID ShellColumnMusicAlbumArtist = new SHCOLUMNID(MusicFormatId, 13);
		public static readonly SHCOLUMNID ShellColumnMusicArtist = new SHCOLUMNID(MusicFormatId, 2);
		public static readonly SHCOLUMNID ShellColumnMusicBeatsPerMinute = new SHCOLUMNID(MusicFormatId, 35);
		public static readonly SHCOLUMNID ShellColumnMusicLyrics = new SHCOLUMNID(MusicFormatId, 12);
		public static readonly SHCOLUMNID ShellColumnMusicTitlenumber = new SHCOLUMNID(MusicFormatId, 7);

		public static readonly SHCOLUMNID ShellColumnAudioLength = new SHCOLUMNID(AudioFormatId, 3);
		public static readonly SHCOLUMNID ShellColumnAudioBitrate = new SHCOLUMNID(AudioFormatId, 4);

		public static readonly SHCOLUMNID ShellColumnSummaryKeywords = new SHCOLUMNID(SummaryInformationFormatId, 5);
		public static readonly SHCOLUMNID ShellColumnSummaryAuthors = new SHCOLUMNID(SummaryInformationFormatId, 4);
		public static readonly SHCOLUMNID ShellColumnSummaryTitle = new SHCOLUMNID(SummaryInformationFormatId, 2);
		public static readonly SHCOLUMNID ShellColumnSummaryComments = new SHCOLUMNID(SummaryInformationFormatId, 6);
		public static readonly SHCOLUMNID ShellColumnSummaryTopic = new SHCOLUMNID(SummaryInformationFormatId, 3);

		public static readonly SHCOLUMNID ShellColumnOwner = new SHCOLUMNID(OwnerFormatId, 4);
		public static readonly SHCOLUMNID ShellColumnLinkTarget = new SHCOLUMNID(LinkFormatId, 2);
		public static readonly SHCOLUMNID ShellColumnCategory = new SHCOLUMNID(CategoryFormatId, 2);
		/// <summary>
		/// This column builds its GUID inline instead of using one of the private fields above.
		/// </summary>
		public static readonly SHCOLUMNID ShellColumnFileDescription = new SHCOLUMNID(new Guid("0CEF7D53-FA64-11D1-A203-0000F81FEDEE"), 3);

		/// <summary>
		/// Together these two fields make up the identity that Equals and the operators compare.
		/// </summary>
		public Guid fmtid;
		public int pid;

		public SHCOLUMNID(Guid p_fmtid, int p_pid) {
			fmtid = p_fmtid;
			pid = p_pid;
		}

		/// <summary>
		/// Every custom column shares CustomFormatId, so only pid tells them apart; e.g.
		/// FromCustomPropertyId(7) equals another call with 7 but not one with 8.
		/// </summary>
		internal static SHCOLUMNID FromCustomPropertyId(int pid) {
			return new SHCOLUMNID(CustomFormatId, pid);
		}

		/// <summary>
		/// Gives the same result as FromCustomPropertyId, which it calls directly.
		/// </summary>
		internal static SHCOLUMNID CreateCustomColumnId(int pid) {
			return FromCustomPropertyId(pid);
		}

		/// <summary>
		/// Delegates to the ValueType default rather than combining fmtid and pid here.
		/// </summary>
		public override int GetHashCode() {
			return base.GetHashCode();
		}

		/// <summary>
		/// True only for a boxed SHCOLUMNID whose fmtid and pid both match; null or any other type
		/// gives false.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;

			if (!(obj is SHCOLUMNID))
				return false;

			if (((SHCOLUMNID)obj).fmtid != fmtid)
				return false;

			return ((SHCOLUMNID)obj).pid == pid;
		}

		/// <summary>
		/// Both operators go through Equals, so they compare fmtid and pid, boxing the right
		/// operand.
		/// </summary>
		public static bool operator !=(SHCOLUMNID pShellColumnId1, SHCOLUMNID pShellColumnId2) {
			return !(pShellColumnId1.Equals(pShellColumnId2));
		}

		public static bool operator ==(SHCOLUMNID pShellColumnId1, SHCOLUMNID pShellColumnId2) {
			return pShellColumnId1.Equals(pShellColumnId2);
		}

		public override string ToString() {
			// GetFields returns public fields only, so the private GUIDs are never seen. Of those,
			// only static SHCOLUMNID fields are tested. The first one equal to this value supplies
			// its name, e.g. a value with StorageFormatId and 10 returns ShellColumnName.
			foreach (var item in GetType().GetFields()) {
				if (!item.IsStatic)
					continue;

				if (item.FieldType != GetType())
					continue;

				if (((SHCOLUMNID)item.GetValue(null)).Equals(this))
					return item.Name;
			}

			// A value with no named match, such as a custom id with pid 42, falls back to "Guid: "
			// followed by the GUID text, then " pid: 42".
			return "Guid: " + this.fmtid.ToString() + " pid: " + this.pid;
		}

		/// <summary>
		/// True only when both the GUID and the pid match ShellColumnInvalid.
		/// </summary>
		public bool IsInvalid()  {
			return ShellColumnInvalid == this;
		}

		/// <summary>
		/// Checks only the GUID, so any pid under CustomFormatId counts as custom.
		/// </summary>
		public bool IsCustomId() {
			return CustomFormatId.Equals(fmtid);
		}
	}
}
