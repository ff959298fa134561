/*
 * Gives file operations that call static methods of a type found by name in an assembly passed to
 * the constructor, in place of the System.IO calls in the base class. Each override binds its
 * target method to a typed delegate through reflection on first use, and keeps that delegate in an
 * instance field for later calls. The looked-up type itself is kept in a static field, so every
 * instance shares it. Callers use these through the same virtual members as SystemIOFile, so
 * either class can stand behind IFile.
 */
using System;
using System.Reflection;
using System.IO;

namespace RenneBex.IO
{
    class AlphaFSFile : SystemIOFile, IFile
    {
        /// <summary>
        /// This assembly is searched only on the first FileType read in the process, because the
        /// type cache is static.
        /// </summary>
        private Assembly m_Assembly;
        /// <summary>
        /// Static and shared: once any instance sets it, later instances built with a different
        /// assembly still use this type.
        /// </summary>
        private static Type m_fileType = null;

        /// <summary>
        /// Each delegate field starts null, is filled by the first call of the matching method, and
        /// is then reused by this instance only.
        /// </summary>
        private FileExistsDelegate m_fileExistsDelegate;
        private FileDeleteDelegate m_fileDeleteDelegate;
        private FileOperationDelegate m_fileCopyDelegate;
        private FileOperationDelegate m_fileMoveDelegate;
        private FileCreateDelegate m_fileCreateDelegate;
        private FileOpenDelegate m_fileOpenDelegate;
        private FileAttributesDelegate m_fileAttributesDelegate;
        private FileDateTimeDelegate m_CreationTimeDelegate;
        private FileDateTimeDelegate m_LastAccessTimeDelegate;
        private FileDateTimeDelegate m_LastWriteTimeDelegate;

        /// <summary>
        /// A delegate's parameters and return type must match the target static method, or
        /// Delegate.CreateDelegate throws ArgumentException when binding.
        /// </summary>
        private delegate void FileOperationDelegate(String src, String destination);
        private delegate bool FileExistsDelegate(String path);
        private delegate void FileDeleteDelegate(String path);
        private delegate FileStream FileCreateDelegate(String path);
        private delegate FileStream FileOpenDelegate(String path, FileMode filemode, FileAccess fileAccess, FileShare fileshare);
        private delegate FileAttributes FileAttributesDelegate(String path);
        private delegate DateTime FileDateTimeDelegate(String path);

        internal AlphaFSFile(Assembly p_Assembly)
        {
            m_Assembly = p_Assembly;
        }


        /// <summary>
        /// Resolves the type by its full name once and returns the cached value on later reads.
        /// </summary>
        private Type FileType
        {
            get
            {
                if (m_fileType == null)
                {
                    m_fileType = m_Assembly.GetType("Alphaleonis.Win32.Filesystem.File");
                }
                return m_fileType;
            }
        }



        public override bool Exists(String path)
        {
            if (m_fileExistsDelegate == null)
            {
                // The exact parameter-type array picks the overload that takes only one string,
                // among any overloads of the same name.
                MethodInfo BarExtract = FileType.GetMethod("Exists", new Type[] { typeof(String) });
                // A null first argument binds a static method; calls through the delegate then
                // skip the per-call cost of MethodInfo.Invoke.
                m_fileExistsDelegate = (FileExistsDelegate)Delegate.CreateDelegate(typeof(FileExistsDelegate), null, BarExtract);
            }
            return m_fileExistsDelegate(path);

        }

        public override void Delete(String path)
        {
            if (m_fileDeleteDelegate == null)
            {
                MethodInfo BarExtract = FileType.GetMethod("Delete", new Type[] { typeof(String) });
                m_fileDeleteDelegate = (FileDeleteDelegate)Delegate.CreateDelegate(typeof(FileDeleteDelegate), null, BarExtract);

            }
            m_fileDeleteDelegate(path);
        }

        public override void Copy(String src, String destination)
        {
            if (m_fileCopyDelegate == null)
            {
                // Copy and Move both use FileOperationDelegate but keep separate fields, since
                // each binds a different method.
                MethodInfo BarExtract = FileType.GetMethod("Copy", new Type[] { typeof(String), typeof(String) });
                m_fileCopyDelegate = (FileOperationDelegate)Delegate.CreateDelegate(typeof(FileOperationDelegate), null, BarExtract);
            }
            m_fileCopyDelegate(src, destination);
        }

        public override void Move(String src, String destination)
        {
            if (m_fileMoveDelegate == null)
            {
                MethodInfo BarExtract = FileType.GetMethod("Move", new Type[] { typeof(String), typeof(String) });
                m_fileMoveDelegate = (FileOperationDelegate)Delegate.CreateDelegate(typeof(FileOperationDelegate), null, BarExtract);
            }
            m_fileMoveDelegate(src, destination);
        }

        public override FileStream Create(String path)
        {
            if (m_fileCreateDelegate == null)
            {
                MethodInfo BarExtract = FileType.GetMethod("Create", new Type[] { typeof(String) });
                m_fileCreateDelegate = (FileCreateDelegate)Delegate.CreateDelegate(typeof(FileCreateDelegate), null, BarExtract);
            }
            // The returned stream belongs to the caller, who must dispose it.
            return m_fileCreateDelegate(path);
        }

        public override FileStream Open(String path, FileMode filemode, FileAccess fileAccess, FileShare fileshare)
        {
            if (m_fileOpenDelegate == null)
            {
                // The four-type array picks the overload taking mode, access and share together.
                MethodInfo BarExtract = FileType.GetMethod("Open", new Type[] { typeof(String), typeof(FileMode), typeof(FileAccess), typeof(FileShare) });
                m_fileOpenDelegate = (FileOpenDelegate)Delegate.CreateDelegate(typeof(FileOpenDelegate), null, BarExtract);
            }
            return m_fileOpenDelegate(path, filemode, fileAccess, fileshare);
        }

        public override FileAttributes GetAttributes(String path)
        {
            if (m_fileAttributesDelegate == null)
            {
                MethodInfo BarExtract = FileType.GetMethod("GetAttributes", new Type[] { typeof(String) });
                m_fileAttributesDelegate = (FileAttributesDelegate)Delegate.CreateDelegate(typeof(FileAttributesDelegate), null, BarExtract);
            }
            return m_fileAttributesDelegate(path);
        }

        /// <summary>
        /// The three time getters share one delegate type but each caches its own bound method.
        /// </summary>
        public override DateTime GetCreationTime(String path)
        {
            if (m_CreationTimeDelegate == null)
            {
                MethodInfo BarExtract = FileType.GetMethod("GetCreationTime", new Type[] { typeof(String) });
                m_CreationTimeDelegate = (FileDateTimeDelegate)Delegate.CreateDelegate(typeof(FileDateTimeDelegate), null, BarExtract);
            }
            return m_CreationTimeDelegate(path);
        }

        public override DateTime GetLastAccessTime(String path)
        {
            if (m_LastAccessTimeDelegate == null)
            {
                MethodInfo BarExtract = FileType.GetMethod("GetLastAccessTime", new Type[] { typeof(String) });
                m_LastAccessTimeDelegate = (FileDateTimeDelegate)Delegate.CreateDelegate(typeof(FileDateTimeDelegate), null, BarExtract);
            }
            return m_LastAccessTimeDelegate(path);
        }

        public override DateTime GetLastWriteTime(String path)
        {
            if (m_LastWriteTimeDelegate == null)
            {
                MethodInfo BarExtract = FileType.GetMethod("GetLastWriteTime", new Type[] { typeof(String) });
                m_LastWriteTimeDelegate = (FileDateTimeDelegate)Delegate.CreateDelegate(typeof(FileDateTimeDelegate), null, BarExtract);
            }
            return m_LastWriteTimeDelegate(path);
        }
    }
}
