using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Library.BaseTreeList
{
    /// <summary>
    /// Shows one row per arg, by its friendly name and bold while unread. The args are kept in a
    /// DataTable with one column per public property of T, so filters and sorts use DataView
    /// syntax. Workers call in from their pool thread: each call runs on the control's own thread
    /// once it has a handle.
    /// </summary>
    public class CtrlBaseTreeList<T> : UserControl where T : IBaseWorkerArgs
    {
        // No property can have this name, so the column never hides one.
        private const string ArgsColumn = "<Args>";

        private readonly TreeView m_treeView = new TreeView();
        private readonly DataTable m_table = new DataTable();
        private readonly PropertyInfo[] m_properties = typeof(T).GetProperties();
        private readonly Dictionary<Guid, DataRow> m_rows = new Dictionary<Guid, DataRow>();
        private readonly Dictionary<Guid, TreeNode> m_nodes = new Dictionary<Guid, TreeNode>();
        private Font m_boldFont;

        private string filter;
        /// <summary>
        /// The row filter that AddArgsRange and UpdateArgsRange apply when asked to.
        /// </summary>
        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
            }
        }

        private bool ifLoading;
        /// <summary>
        /// True suspends drawing until it is set false again.
        /// </summary>
        public bool IfLoading
        {
            get
            {
                return ifLoading;
            }
            set
            {
                OnOwnThread(delegate
                {
                    if (value && !ifLoading)
                    {
                        m_treeView.BeginUpdate();
                    }
                    else if (!value && ifLoading)
                    {
                        m_treeView.EndUpdate();
                    }
                    ifLoading = value;
                });
            }
        }

        public CtrlBaseTreeList()
        {
            foreach (PropertyInfo property in m_properties)
            {
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                m_table.Columns.Add(property.Name, type.IsEnum ? typeof(string) : type);
            }
            m_table.Columns.Add(ArgsColumn, typeof(object));
            m_treeView.Dock = DockStyle.Fill;
            m_treeView.HideSelection = false;
            Controls.Add(m_treeView);
        }

        /// <summary>
        /// Adds a row per arg; with ifFilter, only the rows that match Filter are shown.
        /// </summary>
        public void AddArgsRange(IList<T> args, bool ifFilter)
        {
            OnOwnThread(delegate
            {
                List<DataRow> rows = new List<DataRow>();
                foreach (T arg in args)
                {
                    DataRow row = m_table.NewRow();
                    Fill(row, arg);
                    m_rows.Add(arg.ItemId, row);
                    m_table.Rows.Add(row);
                    rows.Add(row);
                }
                Draw(rows, ifFilter, true);
            });
        }

        /// <summary>
        /// Re-reads the args into their rows and redraws them; with ifRefreshFilter, a row that no
        /// longer matches Filter leaves the view and one that now matches joins it. Every updated
        /// row is redrawn, so ifRefreshNode asks for nothing more.
        /// </summary>
        public void UpdateArgsRange(IList<T> args, bool ifRefreshFilter, bool ifRefreshNode)
        {
            OnOwnThread(delegate
            {
                List<DataRow> rows = new List<DataRow>();
                foreach (T arg in args)
                {
                    DataRow row;
                    if (m_rows.TryGetValue(arg.ItemId, out row))
                    {
                        Fill(row, arg);
                        rows.Add(row);
                    }
                }
                Draw(rows, ifRefreshFilter, false);
            });
        }

        public void RemoveArgsRange(IList<T> args)
        {
            OnOwnThread(delegate
            {
                foreach (T arg in args)
                {
                    DataRow row;
                    if (m_rows.TryGetValue(arg.ItemId, out row))
                    {
                        m_table.Rows.Remove(row);
                        m_rows.Remove(arg.ItemId);
                        Hide(arg.ItemId);
                    }
                }
            });
        }

        /// <summary>
        /// Every arg that matches filter, in the order of sort.
        /// </summary>
        public IList<T> FindArgs(string filter, string sort)
        {
            List<T> result = new List<T>();
            OnOwnThread(delegate
            {
                foreach (DataRow row in m_table.Select(filter, sort))
                {
                    result.Add((T)row[ArgsColumn]);
                }
            });
            return result;
        }

        public void ResetAll()
        {
            OnOwnThread(delegate
            {
                m_table.Rows.Clear();
                m_rows.Clear();
                m_nodes.Clear();
                m_treeView.Nodes.Clear();
            });
        }

        public void MoveFocusToTop()
        {
            OnOwnThread(delegate
            {
                if (m_treeView.Nodes.Count > 0)
                {
                    m_treeView.SelectedNode = m_treeView.Nodes[0];
                    m_treeView.Nodes[0].EnsureVisible();
                }
            });
        }

        private void Fill(DataRow row, T arg)
        {
            foreach (PropertyInfo property in m_properties)
            {
                object value = property.GetValue(arg, null);
                row[property.Name] = value is Enum ? value.ToString() : value ?? DBNull.Value;
            }
            row[ArgsColumn] = arg;
        }

        /// <summary>
        /// Shows the rows that match Filter when ifFilter is set, else the new rows and those
        /// already shown, and draws each shown row from its arg.
        /// </summary>
        private void Draw(List<DataRow> rows, bool ifFilter, bool ifNew)
        {
            HashSet<DataRow> matching = ifFilter ? new HashSet<DataRow>(m_table.Select(filter)) : null;
            foreach (DataRow row in rows)
            {
                T arg = (T)row[ArgsColumn];
                TreeNode node;
                m_nodes.TryGetValue(arg.ItemId, out node);
                if (matching != null ? !matching.Contains(row) : !ifNew && node == null)
                {
                    Hide(arg.ItemId);
                    continue;
                }
                if (node == null)
                {
                    node = m_treeView.Nodes.Add(string.Empty);
                    m_nodes.Add(arg.ItemId, node);
                }
                node.Text = arg.BinaryFileFriendlyName;
                node.Tag = arg;
                node.NodeFont = arg.IsRead ? null : m_boldFont ?? (m_boldFont = new Font(m_treeView.Font, FontStyle.Bold));
            }
        }

        private void Hide(Guid itemId)
        {
            TreeNode node;
            if (m_nodes.TryGetValue(itemId, out node))
            {
                node.Remove();
                m_nodes.Remove(itemId);
            }
        }

        private void OnOwnThread(MethodInvoker action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
