/*
 * Shows live data subscriptions as a checkbox tree that other threads update, and sends unchecked
 * entries back through the unsubscribe callback. Each Add or Remove method moves onto the UI
 * thread, builds a leaf key from a type prefix and its arguments, and finds, creates or removes
 * that node. It then calls ClearEmptyParents, which prunes empty grouping nodes and refreshes the
 * three status-bar counts. Realtime and snapshot identifiers with three or more underscore parts
 * go under a namespace root and a field child; the rest, and all Greeks entries, are root leaves.
 * The user cannot close the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DataStream = syraVik.DataStream;

namespace Forms_Nimble
{
    public class Subscriptions : Form
    {
        /// <summary>
        /// Receives the Tag strings gathered when the user unchecks a node and confirms; if it is
        /// null nothing is sent.
        /// </summary>
        private readonly Action<List<string>> _unsubscribe;
        /// <summary>
        /// Win32 EnableMenuItem flags and the SC_CLOSE system command id, combined to grey out the
        /// window's Close menu item.
        /// </summary>
        private const int MfBycommand = 0;
        private const int MfDisabled = 2;
        private const int ScClose = 61536;
        /// <summary>
        /// Leaf names start with one of these, and ClearEmptyParents counts leaves by that prefix;
        /// the same words also appear as a segment of the dotted Tag strings.
        /// </summary>
        public const string Realtime = "Realtime";
        public const string Snapshot = "Snapshot";
        public const string Greeks = "Greeks";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TreeView _tvSubscriptions;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel txtRtSubscriptions;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripStatusLabel txtSnapshotSubscriptions;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel txtGreeksSubscriptions;

        /// <summary>
        /// Gets the window's system menu so one of its items can be enabled or disabled; here it is
        /// used only to disable Close.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32", EntryPoint = "EnableMenuItem")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        public Subscriptions(Action<List<string>> unsubscribe)
        {
            _unsubscribe = unsubscribe;

            InitializeComponent();
        }

        public void AddRealtimeSubscription(string exchange, string instrumentIdentifier)
        {
            // A call from another thread is re-run on the UI thread through the blocking Invoke,
            // then returns, so the tree is only touched by the thread that owns it.
            if (InvokeRequired)
            {
                Invoke(new System.Action(() =>
                    AddRealtimeSubscription(exchange, instrumentIdentifier)));
                return;
            }

            // Dotted string for the unsubscribe callback, e.g. exchange X and identifier A_B_C
            // give X.A_B_C.Realtime.
            var namespaceSubscription = String.Join(".", exchange, instrumentIdentifier, Realtime);
            // An identifier with fewer than three underscore-separated parts becomes a root leaf.
            // Part 0 is not used for grouping.
            var idParts = instrumentIdentifier.Split('_');
            // Leaf key and text, e.g. Realtime_A_B_C, used at whatever level the leaf lands, so
            // the Remove methods can find it with a deep search.
            var nullNamespaceId = $"{Realtime}_{instrumentIdentifier}";

            if (idParts.Length < 3)
            {
                // Find matches on node Name, which Add(key, text) sets, so a repeated subscription
                // reuses its node and only refreshes Checked and Tag.
                var existingRealtimeSubscription = _tvSubscriptions.Nodes.Find(nullNamespaceId, false)
                                                   .FirstOrDefault() ??
                                                   _tvSubscriptions.Nodes.Add(nullNamespaceId, nullNamespaceId);

                // Setting Checked raises AfterCheck, which returns at once for a checked node, so
                // no unsubscribe prompt appears.
                existingRealtimeSubscription.Checked = true;
                existingRealtimeSubscription.Tag = namespaceSubscription;

                ClearEmptyParents();
                return;
            }

            // For A_B_C the namespace root is B and the field child is C; for A_B_C_D, D is not
            // used for grouping but stays in the leaf key.
            var namespaceId = idParts[1];
            var fieldId = idParts[2];

            // Grouping nodes get no Tag, and ClearEmptyParents treats an untagged root as a
            // namespace node.
            var existingNamespaceSubscription = _tvSubscriptions.Nodes.Find(namespaceId, false)
                                                .FirstOrDefault() ?? _tvSubscriptions.Nodes.Add(namespaceId, namespaceId);
            existingNamespaceSubscription.Checked = true;

            var existingFieldSubscription = existingNamespaceSubscription.Nodes.Find(fieldId, false)
                                            .FirstOrDefault() ??
                                            existingNamespaceSubscription.Nodes.Add(fieldId, fieldId);
            existingFieldSubscription.Checked = true;

            var existingRealtimeSubscription2 = existingFieldSubscription.Nodes.Find(nullNamespaceId, false)
                                               .FirstOrDefault() ??
                                               existingFieldSubscription.Nodes.Add(nullNamespaceId, nullNamespaceId);

            existingRealtimeSubscription2.Checked = true;
            existingRealtimeSubscription2.Tag = namespaceSubscription;

            ClearEmptyParents();
        }

        public void AddSnapshotSubscription(
            string exchange,
            string instrumentIdentifier,
            DataStream.PeriodicityType periodicityType,
            int interval)
        {
            // Moves onto the UI thread in the same way as AddRealtimeSubscription.
            if (InvokeRequired)
            {
                Invoke(
                    new System.Action(
                        () =>
                            AddSnapshotSubscription(exchange, instrumentIdentifier, periodicityType, interval)));
                return;
            }

            // For X, A_B_C and interval 5 this gives X.A_B_C.Snapshot.<periodicity name>.5, using
            // the enum's name.
            var namespaceSubscription = String.Join(".", exchange, instrumentIdentifier, Snapshot, periodicityType.ToString(), interval.ToString());

            var idParts = instrumentIdentifier.Split('_');
            // Periodicity and interval are part of the key, so one instrument at two intervals
            // gets two separate leaves.
            var nullNamespaceId = $"{Snapshot}_{instrumentIdentifier}_{periodicityType}_{interval}";

            // Grouped like realtime: fewer than three parts makes a root leaf, otherwise part 1 is
            // the namespace and part 2 the field.
            if (idParts.Length < 3)
            {
                var existingSnapshotSubscription = _tvSubscriptions.Nodes.Find(nullNamespaceId, false)
                                                   .FirstOrDefault() ??
                                                   _tvSubscriptions.Nodes.Add(nullNamespaceId, nullNamespaceId);

                existingSnapshotSubscription.Checked = true;
                existingSnapshotSubscription.Tag = namespaceSubscription;
                ClearEmptyParents();
                return;
            }

            var namespaceId = idParts[1];
            var fieldId = idParts[2];

            var existingNamespaceSubscription = _tvSubscriptions.Nodes.Find(namespaceId, false)
                                                .FirstOrDefault() ?? _tvSubscriptions.Nodes.Add(namespaceId, namespaceId);
            existingNamespaceSubscription.Checked = true;

            var existingFieldSubscription = existingNamespaceSubscription.Nodes.Find(fieldId, false)
                                            .FirstOrDefault() ??
                                            existingNamespaceSubscription.Nodes.Add(fieldId, fieldId);
            existingFieldSubscription.Checked = true;

            var existingSnapshotSubscription2 = existingFieldSubscription.Nodes.Find(nullNamespaceId, false)
                                               .FirstOrDefault() ??
                                               existingFieldSubscription.Nodes.Add(nullNamespaceId, nullNamespaceId);

            existingSnapshotSubscription2.Checked = true;
            existingSnapshotSubscription2.Tag = namespaceSubscription;

            ClearEmptyParents();
        }

        public void AddRealtimeGreeksSubscription(string exchange, string token)
        {
            if (InvokeRequired)
            {
                Invoke(
                    new System.Action(
                        () =>
                            AddRealtimeGreeksSubscription(exchange, token)));
                return;
            }

            // Greeks entries are never grouped: token T becomes root leaf Greeks_T with Tag
            // X.T.Greeks.
            var namespaceSubscription = String.Join(".", exchange, token, Greeks);

            var nullNamespaceId = $"{Greeks}_{token}";

            var existingGreeksSubscription = _tvSubscriptions.Nodes.Find(nullNamespaceId, false)
                                               .FirstOrDefault() ??
                                               _tvSubscriptions.Nodes.Add(nullNamespaceId, nullNamespaceId);

            existingGreeksSubscription.Checked = true;
            existingGreeksSubscription.Tag = namespaceSubscription;

            ClearEmptyParents();
        }

        public void RemoveRealtimeSubscription(string instrumentIdentifier)
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(() => RemoveRealtimeSubscription(instrumentIdentifier)));
                return;
            }

            var nullNamespaceId = $"{Realtime}_{instrumentIdentifier}";

            // Searches every level, because the leaf may sit under a namespace and field; if the
            // key is not found the call does nothing.
            var existingRealtimeSubscription = _tvSubscriptions.Nodes.Find(nullNamespaceId, true)
                                               .FirstOrDefault();

            if (existingRealtimeSubscription == null)
            {
                return;
            }

            _tvSubscriptions.Nodes.Remove(existingRealtimeSubscription);
            ClearEmptyParents();
        }

        public void RemoveSnapshotSubscription(
            string instrumentIdentifier, DataStream.PeriodicityType periodicityType, int interval)
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(() => RemoveSnapshotSubscription(instrumentIdentifier, periodicityType, interval)));
                return;
            }

            // Must match the key built in AddSnapshotSubscription exactly, periodicity and
            // interval included, or nothing is found.
            var nullNamespaceId = $"{Snapshot}_{instrumentIdentifier}_{periodicityType}_{interval}";

            var existingSnapshotSubscription = _tvSubscriptions.Nodes.Find(nullNamespaceId, true)
                                               .FirstOrDefault();

            if (existingSnapshotSubscription == null)
            {
                return;
            }

            _tvSubscriptions.Nodes.Remove(existingSnapshotSubscription);
            ClearEmptyParents();
        }

        public void RemoveRealtimeGreeksSubscription(string token)

        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(() => RemoveRealtimeGreeksSubscription(token)));
                return;
            }

            // Same key as in AddRealtimeGreeksSubscription, so only a token that was added is
            // found.
            var nullNamespaceId = $"{Greeks}_{token}";

            var existingGreeksSubscription = _tvSubscriptions.Nodes.Find(nullNamespaceId, true)
                                               .FirstOrDefault();

            if (existingGreeksSubscription == null)
            {
                return;
            }

            _tvSubscriptions.Nodes.Remove(existingGreeksSubscription);
            ClearEmptyParents();
        }

        /// <summary>
        /// Every close request that reaches OnClosing is cancelled, so the form keeps its tree and
        /// counts for later Add and Remove calls.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Prevent owned form dispose
            e.Cancel = true;
        }

        private void Subscriptions_Load(object sender, EventArgs e)
        {
            // Greys out the system menu's Close item by its SC_CLOSE command id, which also
            // disables the title-bar close button.
            EnableMenuItem(GetSystemMenu(Handle, false), ScClose, MfBycommand | MfDisabled);
        }

        /// <summary>
        /// Runs after every add and remove to prune the tree and recount. Tagged roots are leaves
        /// and are left alone.
        /// </summary>
        private void ClearEmptyParents()
        {
            var emptyNodes = new List<TreeNode>();

            // Collects childless second-level nodes under untagged roots and passes each one to
            // the root collection's Remove.
            foreach(TreeNode rootNode in _tvSubscriptions.Nodes)
                if(rootNode.Tag == null)
                    emptyNodes.AddRange(rootNode.Nodes.Cast<TreeNode>().Where(secondLevelNode => secondLevelNode.Nodes.Count == 0));

            foreach (var emptyNode in emptyNodes)
            {
                _tvSubscriptions.Nodes.Remove(emptyNode);
            }

            emptyNodes.Clear();

            // Removes untagged roots with no children left, such as a namespace node whose last
            // leaf was removed.
            emptyNodes.AddRange(
                _tvSubscriptions.Nodes.Cast<TreeNode>()
                                .Where(rootNode => rootNode.Tag == null && rootNode.Nodes.Count == 0));

            foreach (var emptyNode in emptyNodes)
            {
                _tvSubscriptions.Nodes.Remove(emptyNode);
            }

            // Tagged root nodes and the leaves filed under a namespace and field are counted.
            var leaves = _tvSubscriptions.Nodes.Cast<TreeNode>().SelectMany(x => x.Tag != null ? new[] { x } : x.Nodes.Cast<TreeNode>().SelectMany(f => f.Nodes.Cast<TreeNode>())).ToList();
            // Only tagged nodes are counted, and the type comes from the Name prefix: roots
            // Realtime_A_B and Greeks_T plus a leaf Realtime_A_B_C under B/C give realtime 2,
            // snapshot 0 and greeks 1.
            txtRtSubscriptions.Text = leaves.Count(x => x.Tag != null && x.Name.StartsWith(Realtime)).ToString();
            txtSnapshotSubscriptions.Text = leaves.Count(x => x.Tag != null && x.Name.StartsWith(Snapshot)).ToString();
            txtGreeksSubscriptions.Text = leaves.Count(x => x.Tag != null && x.Name.StartsWith(Greeks)).ToString();
        }

        /// <summary>
        /// Acts only on an uncheck. The user confirms; on No the box is checked again, which
        /// re-enters this handler and returns early because the node is now checked.
        /// </summary>
        private void _tvSubscriptions_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Checked)
            {
                return;
            }

            if (MessageBox.Show
                    (@"RT Data will be unsubscribed",
                    "Attention", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                e.Node.Checked = true;
                return;
            }

            // Takes the node's own Tag if it has no children, otherwise the Tags of its children
            // and grandchildren: unchecking namespace B gathers every leaf under its fields. This
            // handler removes no nodes itself.
            var namespacesToUnsubscribe = new List<string>();

            var currentNode = e.Node;
            var childNodes = currentNode.Nodes;

            if (e.Node.Nodes.Count > 0)
            {
                foreach (TreeNode node in childNodes)
                {
                    if (node.Nodes.Count > 0)
                    {
                        foreach (TreeNode lastLevelNode in node.Nodes)
                        {
                            if (lastLevelNode.Tag is string tag)
                            {
                                namespacesToUnsubscribe.Add(tag);
                            }
                        }
                    }
                    else
                    {
                        if (node.Tag is string tag)
                        {
                            namespacesToUnsubscribe.Add(tag);
                        }
                    }
                }
            }
            else
            {
                if (currentNode.Tag is string tag)
                {
                    namespacesToUnsubscribe.Add(tag);
                }
            }

            // The list is sent even if no tags were found, in which case it is empty.
            _unsubscribe?.Invoke(namespacesToUnsubscribe);
        }

        /// <summary>
        /// Disables Close again after each move or resize ends, so it stays greyed.
        /// </summary>
        private void Subscriptions_ResizeEnd(object sender, EventArgs e)
        {
            EnableMenuItem(GetSystemMenu(Handle, false), ScClose, MfBycommand | MfDisabled);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the checkbox tree and the status strip, and connects AfterCheck, Load and
        /// ResizeEnd to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this._tvSubscriptions = new System.Windows.Forms.TreeView();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.txtRtSubscriptions = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.txtSnapshotSubscriptions = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.txtGreeksSubscriptions = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tvSubscriptions
            // 
            this._tvSubscriptions.CheckBoxes = true;
            this._tvSubscriptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tvSubscriptions.Location = new System.Drawing.Point(0, 0);
            this._tvSubscriptions.Name = "_tvSubscriptions";
            this._tvSubscriptions.Size = new System.Drawing.Size(439, 211);
            this._tvSubscriptions.TabIndex = 0;
            this._tvSubscriptions.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this._tvSubscriptions_AfterCheck);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.txtRtSubscriptions,
            this.toolStripStatusLabel3,
            this.txtSnapshotSubscriptions,
            this.toolStripStatusLabel2,
            this.txtGreeksSubscriptions});
            this.statusStrip1.Location = new System.Drawing.Point(0, 189);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(439, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(129, 17);
            this.toolStripStatusLabel1.Text = "Realtime subscriptions:";
            // 
            // txtRtSubscriptions
            // 
            this.txtRtSubscriptions.Name = "txtRtSubscriptions";
            this.txtRtSubscriptions.Size = new System.Drawing.Size(13, 17);
            this.txtRtSubscriptions.Text = "0";
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(132, 17);
            this.toolStripStatusLabel3.Text = "Snapshot subscriptions:";
            // 
            // txtSnapshotSubscriptions
            // 
            this.txtSnapshotSubscriptions.Name = "txtSnapshotSubscriptions";
            this.txtSnapshotSubscriptions.Size = new System.Drawing.Size(13, 17);
            this.txtSnapshotSubscriptions.Text = "0";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(115, 17);
            this.toolStripStatusLabel2.Text = "Greeks subscriptions";
            // 
            // txtGreeksSubscriptions
            // 
            this.txtGreeksSubscriptions.Name = "txtGreeksSubscriptions";
            this.txtGreeksSubscriptions.Size = new System.Drawing.Size(13, 17);
            this.txtGreeksSubscriptions.Text = "0";
            // 
            // Subscriptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(439, 211);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this._tvSubscriptions);
            this.MinimumSize = new System.Drawing.Size(455, 250);
            this.Name = "Subscriptions";
            this.Text = "Subscriptions";
            this.Load += new System.EventHandler(this.Subscriptions_Load);
            this.ResizeEnd += new System.EventHandler(this.Subscriptions_ResizeEnd);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
