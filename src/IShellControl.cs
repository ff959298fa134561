using System.ComponentModel;

namespace RenneBex
{
    /// <summary>
    /// Provides the methods a Shell control connected to a <see cref="ShellControlConnector"/> must implement.
    /// </summary>
    public interface IShellControl : ISupportInitializeNotification, ISupportInitialize
    {
        /// <summary>
        /// Callers choose how deep the refresh goes through the level argument.
        /// </summary>
        void Refresh(RefreshLevel pLevel);

        /// <summary>
        /// This overload is the same, but limited to the item the given ID list names.
        /// </summary>
        void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList);

        void FullRefresh();

        void SmartRefresh();

        /// <summary>
        /// Notifies the control that the connector's current folder has changed to the given ID
        /// list.
        /// </summary>
        void FolderChanged(ItemIdList p_ItemIdList);

        void SelectedFileChange(ItemIdList p_ItemIdList);

        bool GoUp();

        ShellControlConnector ShellControlConnector { get; set; }
    }
}
