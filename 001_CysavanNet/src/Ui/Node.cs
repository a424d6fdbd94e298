/*
 * Keeps the grid's rows as two trees over the same nodes. The data tree (owner, dataChildren)
 * holds data objects in insertion order. The display tree (parent, children) is rebuilt from it by
 * sorting, grouping into group nodes and appending bottom-docked rows. The grid context is found
 * by walking parent links up to a RootNode, so a removed node has no grid, layout or header.
 * Attaching subscribes to the accessor's field changes and opens a BindingListHandler per
 * hierarchical list field; their changes flow back, through the dispatcher when synchronization is
 * required, into Update, Reorder, InsertChild and Remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Cysavan.Net.Data;
using Cysavan.Net.Threading;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// One element of the grid's tree: a data object or a group. Rows are light views over nodes.
    /// A data node keeps its data children in insertion order and shows them, sorted and grouped
    /// by the header of their level, as its display children.
    /// </summary>
    public partial class Node
    {
        /// <summary>
        /// Shared by every node; Interlocked.Increment hands each new node a distinct Id, starting
        /// at 1, even when nodes are created on several threads at once. KeyBuilder shifts that Id
        /// into the high 32 bits of the per-row and per-cell keys.
        /// </summary>
        private static int lastId;

        internal readonly int Id;
        /// <summary>
        /// The display parent: the group this row is shown under, or its data parent when no
        /// grouping applies. RebuildDisplay and BuildGroups reassign it, and PrivateContext follows
        /// these links up to the root.
        /// </summary>
        internal Node parent;
        /// <summary>
        /// The data parent, whose dataChildren list holds this node. For a group node it is the
        /// data node (or root) whose children were grouped, so DataLevel skips groups by following
        /// owner links.
        /// </summary>
        internal Node owner;
        internal readonly List<Node> dataChildren = new List<Node>();
        /// <summary>
        /// Replaced as a whole by RebuildDisplay. For a data node it holds group nodes or sorted
        /// data nodes, followed by bottom-docked nodes; for a group it holds its subgroups or its
        /// member rows.
        /// </summary>
        internal List<Node> children = new List<Node>();
        /// <summary>
        /// The row's position among the displayed rows; -1 means not displayed. Visible and
        /// RowIndex read it only after context.EnsureRows.
        /// </summary>
        internal int visibleIndex = -1;
        /// <summary>
        /// Refreshed through context.EvaluateFilter on Attach and on Update; Update rebuilds the
        /// rows only when this value flips.
        /// </summary>
        internal bool passesFilter = true;
        internal int height;

        private readonly IDataAccessor accessor;
        private readonly bool isGroup;
        /// <summary>
        /// Maps each group key to its group node, for every group shown under this data node at all
        /// depths. The next RebuildDisplay reuses these nodes, keeping their expansion and
        /// selection, and detaches the ones it no longer produces.
        /// </summary>
        private Dictionary<string, Node> groupSnapshot;
        private List<BindingListHandler> childLists;
        private bool expanded;
        /// <summary>
        /// Set on a new group during UpdateGroupRecurcively; the next Update expands the group
        /// without raising the expansion events.
        /// </summary>
        private bool pendingExpand;
        private bool selected;
        /// <summary>
        /// Set through Filtered. When true the node is hidden whatever the filters say, and a group
        /// whose children are all hidden is hidden too.
        /// </summary>
        private bool filteredFlag;
        private bool addDataRow;
        private bool attached;
        private RowDockStyle dock;

        public Node()
        {
            Id = Interlocked.Increment(ref lastId);
        }

        internal Node(IDataAccessor accessor, bool isGroup)
            : this()
        {
            this.accessor = accessor;
            this.isGroup = isGroup;
        }

        #region Properties

        public IDataAccessor DataAccessor
        {
            get { return accessor; }
        }

        public bool IsGroup
        {
            get { return isGroup; }
        }

        /// <summary>
        /// The node this one is shown under: the root, a data node or a group.
        /// </summary>
        public Node Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Walks the display parents up to the top node, on every call. Only a RootNode yields a
        /// context. A node that was removed (Remove clears parent) or never inserted therefore gets
        /// null, and so do the Grid, Header and Layout lookups built on it.
        /// </summary>
        public PrivateContext PrivateContext
        {
            get
            {
                Node node = this;
                while (node.parent != null)
                    node = node.parent;
                RootNode root = node as RootNode;
                return root != null ? root._privateContext : null;
            }
        }

        internal Grid Grid
        {
            get
            {
                PrivateContext context = PrivateContext;
                return context != null ? context.Grid : null;
            }
        }

        public Row Row
        {
            get
            {
                PrivateContext context = PrivateContext;
                return new Row(this, context != null ? context.Layout : null);
            }
        }

        /// <summary>
        /// The depth in the displayed tree: 0 for the rows at the top, groups included.
        /// </summary>
        public int RealLevel
        {
            get
            {
                // Counts the parent links and subtracts one for the root. A row directly under the
                // root gives 0; a row under one group under the root gives 1.
                int level = -1;
                for (Node node = parent; node != null; node = node.parent)
                    level++;
                return level;
            }
        }

        /// <summary>
        /// The depth in the data tree, groups left out: it selects the header of the node.
        /// </summary>
        internal int DataLevel
        {
            get
            {
                // Counts owner links until the root, so groups are skipped. A top row (owned by
                // the root) gives 0 and its child gives 1. A group shares the level of the rows it
                // groups, and a node without owner gives 0.
                int level = 0;
                for (Node node = owner; node != null && !(node is RootNode); node = node.owner)
                    level++;
                return level;
            }
        }

        /// <summary>
        /// The number of group rows above this row.
        /// </summary>
        internal int GroupDepth
        {
            get
            {
                // Counts consecutive group parents: a row under two nested groups gives 2.
                // Counting stops at the first data node or at the root.
                int depth = 0;
                for (Node node = parent; node != null && node.isGroup; node = node.parent)
                    depth++;
                return depth;
            }
        }

        internal Header Header
        {
            get
            {
                PrivateContext context = PrivateContext;
                return context != null ? context.GetHeader(DataLevel) : null;
            }
        }

        public int ChildrenCount
        {
            // A group counts its display children; a data node counts all its data children,
            // filtered and docked ones included.
            get { return isGroup ? children.Count : dataChildren.Count; }
        }

        public bool Expanded
        {
            get { return expanded; }
            set { SetExpanded(value, true); }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected == value)
                    return;
                Grid grid = Grid;
                if (grid == null)
                {
                    selected = value;
                    return;
                }
                // Selecting is ignored while the grid's selection is disabled, but clearing a
                // selection still goes ahead.
                if (value && !grid.Selection.Enabled)
                    return;
                Row row = Row;
                // The changing handler returns the state to apply, and when that equals the
                // current state nothing happens. Otherwise the flag is stored, the context and the
                // grid's selection are updated, and the row is repainted before SelectionChanged
                // is raised.
                bool newState = grid.impl.FireSelectionChanging(row, value);
                if (newState == selected)
                    return;
                selected = newState;
                PrivateContext.OnSelectionChanged(this);
                grid.impl.UpdateSelection(this);
                row.Invalidate();
                grid.impl.FireSelectionChanged(row);
            }
        }

        public bool Visible
        {
            get
            {
                PrivateContext context = PrivateContext;
                // A node outside a grid is never visible; otherwise context.EnsureRows runs before
                // visibleIndex is read.
                if (context == null)
                    return false;
                context.EnsureRows();
                return visibleIndex >= 0;
            }
        }

        /// <summary>
        /// The position of the row among the displayed rows, which orders the selection.
        /// </summary>
        public int RowIndex
        {
            get { return Visible ? visibleIndex : -1; }
        }

        public bool Filtered
        {
            get { return filteredFlag; }
            set
            {
                if (filteredFlag != value)
                {
                    filteredFlag = value;
                    PrivateContext context = PrivateContext;
                    if (context != null)
                        context.InvalidateRows();
                }
            }
        }

        public RowDockStyle Dock
        {
            get { return dock; }
            set
            {
                if (dock != value)
                {
                    dock = value;
                    // Bottom docking is applied by the data parent's RebuildDisplay, so the owner
                    // reorders its children. A node without owner only stores the value.
                    Node dataParent = owner;
                    if (dataParent != null)
                        dataParent.Reorder();
                }
            }
        }

        public bool IsAddDataRow
        {
            get { return addDataRow; }
        }

        public bool IsAddDataRowIndirectly
        {
            get
            {
                // Walks the display parents, so a row inside a group under an add-data row also
                // counts; the node itself counts too.
                for (Node node = this; node != null; node = node.parent)
                    if (node.addDataRow)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// A data node shows the header of its children's level above its first child.
        /// </summary>
        public bool CanShowSubHeader
        {
            get
            {
                // The root and groups never show a sub-header. A data node shows one when the
                // header of its children's data level exists, is visible and is not the top header
                // (Level > 0).
                if (isGroup || this is RootNode)
                    return false;
                PrivateContext context = PrivateContext;
                Header header = context != null ? context.GetHeader(DataLevel + 1) : null;
                return header != null && header.Visible && header.Level > 0;
            }
        }

        public int VisibleChildren
        {
            get
            {
                int count = 0;
                if (Visible)
                    foreach (Node child in children)
                        if (child.visibleIndex >= 0)
                            count++;
                return count;
            }
        }

        public int TotalVisibleChildren
        {
            get
            {
                int count = 0;
                // Counts the displayed descendants reached through expanded nodes: each visible
                // child counts 1 plus its own total, and a collapsed or invisible node gives 0.
                // For example, two visible children, one collapsed and one expanded with three
                // visible rows, give 1 + (1 + 3) = 5.
                if (Visible && expanded)
                    foreach (Node child in children)
                        if (child.visibleIndex >= 0)
                            count += 1 + child.TotalVisibleChildren;
                return count;
            }
        }

        internal bool HasShownChildren
        {
            get
            {
                foreach (Node child in children)
                    if (child.IsShown)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Whether the node passes the filters: a group passes when one of its children does.
        /// </summary>
        internal bool IsShown
        {
            get
            {
                // An explicit Filtered flag wins. Otherwise a group is shown when any of its
                // children is, checked down through nested groups, and a data node is shown when
                // it passes the filters or is the add-data row.
                if (filteredFlag)
                    return false;
                return isGroup ? HasShownChildren : (passesFilter || addDataRow);
            }
        }

        #endregion

        #region Expansion and visibility

        /// <summary>
        /// With fireEvents, a RowExpansionChanging handler that returns true cancels the change;
        /// without it, no events are raised, which pending group expansion relies on. The Row is
        /// taken before the change and passed to both events.
        /// </summary>
        internal void SetExpanded(bool value, bool fireEvents)
        {
            if (expanded == value)
                return;
            Grid grid = Grid;
            Row row = Row;
            if (fireEvents && grid != null && grid.impl.FireRowExpansionChanging(row, value))
                return;
            expanded = value;
            PrivateContext context = PrivateContext;
            if (context != null)
                context.InvalidateRows();
            if (fireEvents && grid != null)
                grid.impl.FireRowExpansionChanged(row);
        }

        public void ExpandAll()
        {
            // Expands every display descendant top down, groups included, but not this node
            // itself. The loop runs over a copy, so a RebuildDisplay during an expansion event,
            // which replaces the children list, does not disturb it.
            foreach (Node child in children.ToArray())
            {
                child.SetExpanded(true, true);
                child.ExpandAll();
            }
        }

        public void CollapseAll()
        {
            // Collapses bottom up: first the descendants of each child, then the child itself.
            // This node is left as it is.
            foreach (Node child in children.ToArray())
            {
                child.CollapseAll();
                child.SetExpanded(false, true);
            }
        }

        public void EnsureVisible()
        {
            // Expands every display ancestor below the root, groups included. The layout scrolls
            // only when the row is then actually displayed, since filters may still hide it.
            for (Node node = parent; node != null && !(node is RootNode); node = node.parent)
                node.SetExpanded(true, true);
            PrivateContext context = PrivateContext;
            if (context != null && context.Layout != null && Visible)
                context.Layout.EnsureVisible(visibleIndex);
        }

        public bool HasIndirectParent(Node node)
        {
            // Starts from this node, so a node counts as its own indirect parent. Display parents
            // are followed, so groups match too.
            for (Node current = this; current != null; current = current.parent)
                if (current == node)
                    return true;
            return false;
        }

        public void ShowChildren()
        {
            PrivateContext context = PrivateContext;
            if (context != null)
            {
                context.InvalidateRows();
                context.EnsureRows();
            }
        }

        public void SetAddDataRowFlag()
        {
            addDataRow = true;
            Row.Invalidate();
        }

        public void DropAddDataRowFlag()
        {
            addDataRow = false;
            Row.Invalidate();
        }

        #endregion

        #region Adding and removing

        /// <summary>
        /// Adds a data object as a child at the given position, raising RowAdding and RowAdded.
        /// A RowAdding handler may replace the object or the position; a null object adds nothing.
        /// </summary>
        internal Row Insert(object dataObject, InsertionType position)
        {
            // Called on a group, the new node goes into the group's data owner, and grouping then
            // places it. The RowAdding event still gets this group's row as parent, or null for
            // the root.
            Node dataParent = isGroup ? owner : this;
            Grid grid = Grid;
            if (grid != null)
                grid.impl.FireRowAdding(this is RootNode ? null : Row, ref dataObject, ref position);
            if (dataObject == null)
                return null;
            Node node = new Node(DataHelper.SelectAccessor(dataObject), false);
            dataParent.InsertChild(node, position);
            if (grid != null)
                grid.impl.FireRowAdded(node.Row);
            return node.Row;
        }

        internal Row AddRow(Grid.Impl.BindingListAddHandler.DataIndicatorAccessor indicator)
        {
            Node node = new Node(indicator, false);
            InsertChild(node, InsertionType.End);
            return node.Row;
        }

        internal void InsertChild(Node node, InsertionType position)
        {
            // Resolves the index. Begin gives 0, and a sibling found among the data children gives
            // its own index or the one after it. End, null and a sibling that is not found all
            // append. For example, with [A, B, C] and After(B) the node goes to index 2, giving
            // [A, B, X, C].
            int index = dataChildren.Count;
            if (ReferenceEquals(position, InsertionType.Begin))
                index = 0;
            else if (position != null && position.Sibling != null)
            {
                int sibling = dataChildren.IndexOf(position.Sibling);
                if (sibling >= 0)
                    index = position.AfterSibling ? sibling + 1 : sibling;
            }
            node.owner = this;
            node.parent = this;
            dataChildren.Insert(index, node);
            // Outside a grid the node is only stored, with this node as provisional display
            // parent. Inside one, Attach covers the node's whole data subtree, and Reorder moves
            // the node under a group when grouping applies.
            PrivateContext context = PrivateContext;
            if (context != null)
            {
                node.Attach(context);
                Reorder();
            }
        }

        public void RemoveChild(Node node)
        {
            // Only a node whose data owner is this node (or, for a group, the group's owner) is
            // removed; any other node is ignored.
            if (node != null && node.owner == (isGroup ? owner : this))
                node.Remove();
        }

        /// <summary>
        /// Takes the node out of the tree, raising RowRemoving and RowRemoved.
        /// </summary>
        internal void Remove()
        {
            Node dataParent = owner;
            if (dataParent == null)
                return;
            PrivateContext context = PrivateContext;
            Grid grid = context != null ? context.Grid : null;
            // The Row is taken while the node is still in the tree, and the same Row goes to
            // RowRemoving and RowRemoved.
            Row row = Row;
            if (grid != null)
                grid.impl.FireRowRemoving(row);
            dataParent.dataChildren.Remove(this);
            // Detach and the data parent's Reorder run before parent and owner are cleared.
            // Clearing them afterwards cuts the node and its subtree off from the context, and a
            // second Remove finds no owner and does nothing.
            if (context != null)
            {
                Detach(context);
                dataParent.Reorder();
            }
            parent = null;
            owner = null;
            if (grid != null)
                grid.impl.FireRowRemoved(row);
        }

        /// <summary>
        /// Removes every data child, each with its events.
        /// </summary>
        internal void Clear()
        {
            PrivateContext context = PrivateContext;
            // AttachingRow stays set for the whole loop and is cleared in finally, even when an
            // event handler throws.
            if (context != null)
                context.AttachingRow = true;
            try
            {
                // Removes from the end, so each removal leaves the indexes still to visit
                // unchanged.
                for (int i = dataChildren.Count - 1; i >= 0; i--)
                    dataChildren[i].Remove();
            }
            finally
            {
                if (context != null)
                    context.AttachingRow = false;
            }
        }

        private void Attach(PrivateContext context)
        {
            // The attached flag limits the subscriptions and the filter evaluation to one per
            // attachment. The recursion into data children runs on every call.
            if (!attached)
            {
                attached = true;
                if (accessor != null && !isGroup)
                    accessor.FieldChanged += OnFieldChanged;
                context.EvaluateFilter(this);
                Grid grid = context.Grid;
                // With hierarchical fields enabled, each field whose value is an IList gets a
                // BindingListHandler. The handler's constructor inserts one child node per item
                // right away; fields holding other values are skipped.
                if (!isGroup && accessor != null && grid.Hierarchy.EnableHierarchicalFields)
                {
                    IList<IDataField> fields = accessor.HierarchicalFields;
                    if (fields != null)
                        foreach (IDataField field in fields)
                        {
                            IList list = field.Value as IList;
                            if (list != null)
                            {
                                if (childLists == null)
                                    childLists = new List<BindingListHandler>();
                                childLists.Add(new BindingListHandler(this, list));
                            }
                        }
                }
            }
            foreach (Node child in dataChildren)
                child.Attach(context);
        }

        private void Detach(PrivateContext context)
        {
            // Children are detached first, the reverse of Attach. List handlers are only
            // unsubscribed, so their nodes stay as data children.
            foreach (Node child in dataChildren)
                child.Detach(context);
            if (attached)
            {
                attached = false;
                if (accessor != null && !isGroup)
                    accessor.FieldChanged -= OnFieldChanged;
                if (childLists != null)
                {
                    foreach (BindingListHandler handler in childLists)
                        handler.Unsubscribe();
                    childLists = null;
                }
            }
            // The context is told about this node and about every group node in its display
            // children, nested ones included, because those groups leave the tree with it.
            context.OnNodeDetached(this);
            foreach (Node group in GroupNodes(children))
                context.OnNodeDetached(group);
        }

        #endregion

        #region Updates

        private void OnFieldChanged(object sender, FieldChangedEventArgs e)
        {
            PrivateContext context = PrivateContext;
            if (context == null)
                return;
            IDataField field = e.Field;
            IDispatcher dispatcher = context.Dispatcher;
            // When the dispatcher says synchronization is required, Update runs through it: queued
            // with Dispatch when the grid's asynchronousUpdates is set, otherwise through
            // SyncDispatch. Otherwise Update runs directly.
            if (dispatcher.SynchronizationRequired)
            {
                DelegateTask task = new DelegateTask(delegate { Update(field, true); });
                if (context.Grid.impl.asynchronousUpdates)
                    dispatcher.Dispatch(task);
                else
                    dispatcher.SyncDispatch(task);
            }
            else
                Update(field, true);
        }

        /// <summary>
        /// Takes a change of the node's data into account: a pending group expansion, the filters,
        /// the order among its siblings and the painted cells; with notify, raises RowUpdated.
        /// </summary>
        public void Update(IDataField field, bool notify)
        {
            PrivateContext context = PrivateContext;
            if (context == null)
                return;
            if (pendingExpand)
            {
                pendingExpand = false;
                SetExpanded(true, false);
            }
            if (!isGroup && accessor != null)
            {
                bool passed = passesFilter;
                context.EvaluateFilter(this);
                if (passed != passesFilter)
                    context.InvalidateRows();
                // The data parent is sorted again only when context.AffectsOrder says the changed
                // field matters for its order. Groups and nodes without accessor are only
                // repainted and reported.
                if (owner != null && context.AffectsOrder(owner, field))
                    owner.Reorder();
            }
            Row row = Row;
            row.Invalidate();
            // The field may be null, for example after an ItemChanged list event that names no
            // property.
            if (notify)
                context.Grid.impl.FireRowUpdated(row, field);
        }

        #endregion

        #region Sorting and grouping

        /// <summary>
        /// Builds the display children again from the data children: grouped by the grouped columns
        /// of the children's header, sorted by its sorted columns.
        /// </summary>
        internal void Reorder()
        {
            PrivateContext context = PrivateContext;
            if (context == null)
                return;
            RebuildDisplay(context, null);
            context.InvalidateRows();
        }

        private void RebuildDisplay(PrivateContext context, List<Node> expandableNodes)
        {
            // The root's children use header 0. A data node's children use the header one level
            // below its own DataLevel, so a top row's children use header 1.
            Header header = context.GetHeader(this is RootNode ? 0 : DataLevel + 1);
            List<Node> nodes = new List<Node>();
            List<Node> docked = new List<Node>();
            foreach (Node node in dataChildren)
                (node.dock == RowDockStyle.Bottom ? docked : nodes).Add(node);
            // Sorting runs first, and BuildGroups keeps each group's members in input order, so
            // rows stay sorted within their groups.
            context.Sort(nodes, header);
            IList<Column> grouped = context.GetGroupedColumns(header);
            Dictionary<string, Node> previous = groupSnapshot;
            groupSnapshot = null;
            if (grouped.Count == 0)
            {
                foreach (Node node in nodes)
                    node.parent = this;
            }
            else
            {
                groupSnapshot = new Dictionary<string, Node>();
                nodes = BuildGroups(this, nodes, grouped, 0, string.Empty, previous, expandableNodes);
            }
            foreach (Node node in docked)
                node.parent = this;
            nodes.AddRange(docked);
            children = nodes;
            // Groups from the old snapshot that the new grouping did not produce are reported
            // detached. Without grouped columns the snapshot is null, so all of them are.
            if (previous != null)
                foreach (Node group in previous.Values)
                    if (groupSnapshot == null || !groupSnapshot.ContainsKey(group.groupKey))
                        context.OnNodeDetached(group);
        }

        /// <summary>
        /// The group's path: the parent group's key followed by /column id=type full name:value,
        /// with nothing after = for a null value. Grouping by City and then Year gives
        /// /City=System.String:Oslo and, below it, /City=System.String:Oslo/Year=System.Int32:2020.
        /// The type name keeps the int 1 and the string "1" in separate groups.
        /// </summary>
        private string groupKey;

        /// <summary>
        /// Builds one level of groups for grouped[depth] and recurses for deeper columns. It runs
        /// on the data node at every depth, so every group is recorded in this node's groupSnapshot
        /// and owned by it; displayParent only sets the group's display parent.
        /// </summary>
        private List<Node> BuildGroups(Node displayParent, List<Node> nodes, IList<Column> grouped, int depth,
            string keyPrefix, Dictionary<string, Node> previous, List<Node> expandableNodes)
        {
            Column column = grouped[depth];
            List<Node> groups = new List<Node>();
            Dictionary<string, List<Node>> members = new Dictionary<string, List<Node>>();
            foreach (Node node in nodes)
            {
                IDataField field = node.accessor != null ? node.accessor[column.Id] : null;
                object value = field != null ? field.Value : null;
                string key = keyPrefix + "/" + column.Id + "=" + (value == null ? string.Empty : value.GetType().FullName + ":" + value);
                List<Node> list;
                if (!members.TryGetValue(key, out list))
                {
                    Node group;
                    // A group from the previous snapshot with the same key is reused with its
                    // state. A new group takes Preferences.Grid.ExpandGroups either at once or,
                    // when an expandable list is given, as a pendingExpand that a later Update
                    // applies.
                    if (previous == null || !previous.TryGetValue(key, out group))
                    {
                        group = new Node(new GroupDataAccessor(column.Id, value, field), true);
                        group.groupKey = key;
                        group.owner = this;
                        if (expandableNodes != null)
                        {
                            group.pendingExpand = Preferences.Grid.ExpandGroups;
                            expandableNodes.Add(group);
                        }
                        else
                            group.expanded = Preferences.Grid.ExpandGroups;
                    }
                    groupSnapshot[key] = group;
                    groups.Add(group);
                    members.Add(key, list = new List<Node>());
                }
                list.Add(node);
            }
            PrivateContext context = PrivateContext;
            // Groups are ordered by context.CompareValues on their values, reversed only for a
            // Descending column.
            bool descending = column.SortDirection == SortDirection.Descending;
            groups.Sort(delegate(Node x, Node y)
            {
                int result = context.CompareValues(((GroupDataAccessor)x.accessor).GroupValue, ((GroupDataAccessor)y.accessor).GroupValue);
                return descending ? -result : result;
            });
            foreach (Node group in groups)
            {
                group.parent = displayParent;
                List<Node> list = members[group.groupKey];
                // Further grouped columns split the members again under this group. At the last
                // column the members become the group's children, with the group as their display
                // parent.
                if (depth + 1 < grouped.Count)
                    group.children = BuildGroups(group, list, grouped, depth + 1, group.groupKey, previous, expandableNodes);
                else
                {
                    foreach (Node node in list)
                        node.parent = group;
                    group.children = list;
                }
            }
            return groups;
        }

        private static IEnumerable<Node> GroupNodes(List<Node> nodes)
        {
            // Yields group nodes depth first, each before its subgroups. It does not enter data
            // nodes, whose groups belong to their own snapshots.
            foreach (Node node in nodes)
                if (node.isGroup)
                {
                    yield return node;
                    foreach (Node inner in GroupNodes(node.children))
                        yield return inner;
                }
        }

        /// <summary>
        /// Records the group nodes shown now, so that regrouping reuses them with their expansion
        /// and selection.
        /// </summary>
        public void UpdateGroupSnapshotsRecurcively()
        {
            groupSnapshot = null;
            foreach (Node group in GroupNodes(children))
            {
                if (groupSnapshot == null)
                    groupSnapshot = new Dictionary<string, Node>();
                groupSnapshot[group.groupKey] = group;
            }
            foreach (Node child in dataChildren)
                child.UpdateGroupSnapshotsRecurcively();
        }

        /// <summary>
        /// Groups the data children of this node and of its descendants again. New groups that must
        /// start expanded go to expandableNodes (Update expands them); selected nodes are recorded
        /// in restoreSelection.
        /// </summary>
        public void UpdateGroupRecurcively(List<Node> expandableNodes, IDictionary<Node, Node> restoreSelection)
        {
            PrivateContext context = PrivateContext;
            if (context == null)
                return;
            // New groups are collected into expandableNodes. Each selected group and data node
            // below this node is then recorded with itself as key, and the recursion goes on
            // through the data children.
            RebuildDisplay(context, expandableNodes);
            foreach (Node group in GroupNodes(children))
                if (group.selected)
                    restoreSelection[group] = group;
            foreach (Node child in dataChildren)
            {
                if (child.selected)
                    restoreSelection[child] = child;
                child.UpdateGroupRecurcively(expandableNodes, restoreSelection);
            }
        }

        /// <summary>
        /// Sorts the display children of this node and of its descendants again.
        /// </summary>
        internal void SortRecursively(PrivateContext context)
        {
            // Unlike Reorder this does not invalidate the rows; the display of the whole data
            // subtree below this node is rebuilt.
            RebuildDisplay(context, null);
            foreach (Node child in dataChildren)
                child.SortRecursively(context);
        }

        internal IEnumerable<Node> DataDescendants()
        {
            foreach (Node child in dataChildren)
            {
                yield return child;
                foreach (Node inner in child.DataDescendants())
                    yield return inner;
            }
        }

        #endregion

        #region Binding list handler

        /// <summary>
        /// Keeps the children of a node in step with a bound list: one node per item, in list
        /// order; an IBindingList's additions, removals, moves and resets are followed.
        /// </summary>
        public sealed class BindingListHandler : IDisposable
        {
            private readonly Node _parent;
            private readonly IList _list;
            /// <summary>
            /// _nodes[i] is the node made for _list[i]; list change events are resolved through
            /// these indexes.
            /// </summary>
            private readonly List<Node> _nodes = new List<Node>();
            /// <summary>
            /// With a typed list's item properties, items that are ICustomTypeDescriptor are read
            /// through a DescriptorAccessor.
            /// </summary>
            private readonly PropertyDescriptorCollection _itemProperties;
            private Node _lastAddedNode;

            public BindingListHandler(Node parent, IList innerList)
            {
                _parent = parent;
                _list = innerList;
                ITypedList typedList = innerList as ITypedList;
                _itemProperties = typedList != null ? typedList.GetItemProperties(null) : null;
                // Each current item gets a node at the end. Only an IBindingList that supports
                // change notification is followed afterwards, so a plain IList is read once.
                if (_list != null)
                {
                    foreach (object item in _list)
                        _nodes.Add(AddNode(item, _nodes.Count));
                    IBindingList bindingList = _list as IBindingList;
                    if (bindingList != null && bindingList.SupportsChangeNotification)
                        bindingList.ListChanged += OnListChanged;
                }
            }

            public IList BoundList
            {
                get { return _list; }
            }

            public IList<Row> BoundRows
            {
                get
                {
                    List<Row> rows = new List<Row>(_nodes.Count);
                    foreach (Node node in _nodes)
                        rows.Add(node.Row);
                    return rows.AsReadOnly();
                }
            }

            public Node LastAddedNode
            {
                get { return _lastAddedNode; }
            }

            public Node GetNode(int position)
            {
                return position >= 0 && position < _nodes.Count ? _nodes[position] : null;
            }

            public int GetNodeIndex(Node node)
            {
                return _nodes.IndexOf(node);
            }

            public void Dispose()
            {
                // Unsubscribes before removing, so list events no longer reach this handler; each
                // node is then removed, with the grid's removal events when it is in a grid.
                Unsubscribe();
                foreach (Node node in _nodes.ToArray())
                    node.Remove();
                _nodes.Clear();
            }

            internal void Unsubscribe()
            {
                IBindingList bindingList = _list as IBindingList;
                if (bindingList != null)
                    bindingList.ListChanged -= OnListChanged;
            }

            private Node AddNode(object item, int position)
            {
                // Picks a neighbour from _nodes before the new node is stored. A position inside
                // the list inserts before the node now there, the end inserts after the last node,
                // and an empty list appends. With [A, B], position 1 gives Before(B) and position
                // 2 gives After(B).
                Node sibling = position < _nodes.Count ? _nodes[position] : (_nodes.Count > 0 ? _nodes[_nodes.Count - 1] : null);
                InsertionType insertion = sibling == null ? InsertionType.End
                    : position >= _nodes.Count ? InsertionType.After(new Row(sibling, null)) : InsertionType.Before(new Row(sibling, null));
                IDataAccessor accessor = _itemProperties != null && item is ICustomTypeDescriptor
                    ? new DescriptorAccessor(item, _itemProperties)
                    : DataHelper.SelectAccessor(item);
                Node node = new Node(accessor, false);
                Grid grid = _parent.Grid;
                object dataObject = item;
                if (grid != null)
                    grid.impl.FireRowAdding(_parent is RootNode ? null : _parent.Row, ref dataObject, ref insertion);
                _parent.InsertChild(node, insertion);
                if (grid != null)
                    grid.impl.FireRowAdded(node.Row);
                return node;
            }

            private void OnListChanged(object sender, ListChangedEventArgs e)
            {
                PrivateContext context = _parent.PrivateContext;
                if (context != null && context.Dispatcher.SynchronizationRequired)
                {
                    context.Dispatcher.SyncDispatch(new DelegateTask(delegate { OnListChanged(sender, e); }));
                    return;
                }
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemAdded:
                        // Out-of-range indexes are ignored. AddNode runs before _nodes.Insert
                        // because it reads the node currently at NewIndex to find the insertion
                        // point.
                        if (e.NewIndex >= 0 && e.NewIndex < _list.Count)
                        {
                            _lastAddedNode = AddNode(_list[e.NewIndex], e.NewIndex);
                            _nodes.Insert(e.NewIndex, _lastAddedNode);
                        }
                        break;
                    case ListChangedType.ItemDeleted:
                        if (e.NewIndex >= 0 && e.NewIndex < _nodes.Count)
                        {
                            Node node = _nodes[e.NewIndex];
                            _nodes.RemoveAt(e.NewIndex);
                            node.Remove();
                        }
                        break;
                    case ListChangedType.ItemMoved:
                        // The node keeps its state and raises no removal events. _nodes is
                        // rearranged, then the node goes into the data children before the node
                        // that now follows it in _nodes, or at the end when none does. With [A, B,
                        // C] and a move from 0 to 2, _nodes becomes [B, C, A] and A is appended.
                        if (e.OldIndex >= 0 && e.OldIndex < _nodes.Count && e.NewIndex >= 0 && e.NewIndex < _nodes.Count)
                        {
                            Node node = _nodes[e.OldIndex];
                            _nodes.RemoveAt(e.OldIndex);
                            _nodes.Insert(e.NewIndex, node);
                            _parent.dataChildren.Remove(node);
                            int index = e.NewIndex + 1 < _nodes.Count ? _parent.dataChildren.IndexOf(_nodes[e.NewIndex + 1]) : -1;
                            _parent.dataChildren.Insert(index >= 0 ? index : _parent.dataChildren.Count, node);
                            _parent.Reorder();
                            if (context != null)
                                context.Grid.impl.FireRowMoved(node.Row);
                        }
                        break;
                    case ListChangedType.ItemChanged:
                        if (e.NewIndex >= 0 && e.NewIndex < _nodes.Count)
                        {
                            Node node = _nodes[e.NewIndex];
                            IDataField field = e.PropertyDescriptor != null && node.accessor != null ? node.accessor[e.PropertyDescriptor.Name] : null;
                            node.Update(field, true);
                        }
                        break;
                    case ListChangedType.Reset:
                        // Every node is removed and new ones are made for the list's current
                        // items, so the new rows start collapsed and unselected.
                        foreach (Node node in _nodes.ToArray())
                            node.Remove();
                        _nodes.Clear();
                        foreach (object item in _list)
                            _nodes.Add(AddNode(item, _nodes.Count));
                        break;
                }
                // The currency manager may have moved Position before these rows were updated.
                if (context != null && (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemDeleted))
                    context.Grid.impl.UpdateCurrent();
            }
        }

        #endregion
    }
}
