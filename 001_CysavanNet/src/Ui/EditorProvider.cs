using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Threading;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The editors the grid uses for a field type: the default text editor for IConvertible types, else
    /// the system UITypeEditor that TypeDescriptor names for the type. Editors are created once per type; the
    /// first Grid loads the system editors on a thread-pool thread, so every member is thread-safe.
    /// </summary>
    public static class EditorProvider
    {
        private static readonly Type[] systemTypes =
        {
            typeof(DateTime), typeof(Color), typeof(Font), typeof(Image), typeof(Icon), typeof(Cursor), typeof(ContentAlignment)
        };

        private static readonly object sync = new object();
        private static readonly Dictionary<Type, UITypeEditor> editors = new Dictionary<Type, UITypeEditor>();
        private static IDictionary<Type, UITypeEditor> systemEditors;

        /// <summary>
        /// Gets the system editors of the common framework types (dates, colours, fonts, images, icons,
        /// cursors, alignments), by type.
        /// </summary>
        public static IDictionary<Type, UITypeEditor> SystemEditors
        {
            get
            {
                lock (sync)
                {
                    if (systemEditors == null)
                    {
                        Dictionary<Type, UITypeEditor> found = new Dictionary<Type, UITypeEditor>();
                        foreach (Type type in systemTypes)
                        {
                            UITypeEditor editor = GetSystemEditor(type);
                            if (editor != null)
                                found.Add(type, editor);
                        }
                        systemEditors = new ReadOnlyDictionary<Type, UITypeEditor>(found);
                    }
                    return systemEditors;
                }
            }
        }

        /// <summary>
        /// Gets the editor for a field type: the grid's default text editor for IConvertible types
        /// (numbers, dates, booleans, enums, strings), else its system editor, else null.
        /// </summary>
        internal static UITypeEditor GetEditor(Type fieldType)
        {
            if (fieldType == null)
                return null;
            Type type = Nullable.GetUnderlyingType(fieldType) ?? fieldType;
            if (typeof(IConvertible).IsAssignableFrom(type))
                return Grid.Impl.defaultStringEditor;
            lock (sync)
            {
                return GetSystemEditor(type);
            }
        }

        /// <summary>
        /// The editor TypeDescriptor names for the type, created once. Call under the lock. Some system
        /// editors create controls in their constructor, which may install a WinForms synchronization
        /// context on the calling thread: the thread's own context is put back.
        /// </summary>
        private static UITypeEditor GetSystemEditor(Type type)
        {
            UITypeEditor editor;
            if (!editors.TryGetValue(type, out editor))
            {
                SynchronizationContext context = SynchronizationContext.Current;
                try
                {
                    editor = TypeDescriptor.GetEditor(type, typeof(UITypeEditor)) as UITypeEditor;
                }
                catch (Exception)
                {
                    editor = null;
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                }
                editors.Add(type, editor);
            }
            return editor;
        }
    }
}
