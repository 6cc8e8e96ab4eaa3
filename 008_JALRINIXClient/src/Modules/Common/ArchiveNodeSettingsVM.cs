using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Prism.Mvvm;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Node of the archive tree as the settings show it: only some nodes of the full tree
    /// (ArchiveNodeVM) are displayed, and a displayed node hangs below its nearest displayed
    /// ancestor. Adding, moving and removing a displayed node changes the full tree as well.
    /// </summary>
    public class ArchiveNodeSettingsVM : BindableBase
    {
        private readonly bool _isBridalinUser;
        private ImmutableArray<ArchiveNodeSettingsVM> _displayedChildren = ImmutableArray<ArchiveNodeSettingsVM>.Empty;
        private ArchiveNodeSettingsVM _parent;
        private bool _isNewlyAddedNode;

        private ArchiveNodeSettingsVM(ArchiveNodeVM node, bool isBridalinUser)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            _isBridalinUser = isBridalinUser;
        }

        /// <summary>
        /// Builds the displayed tree below root from the given nodes of the full tree; root is
        /// always the top of it.
        /// </summary>
        public static ArchiveNodeSettingsVM Create(ArchiveNodeVM root, IEnumerable<ArchiveNodeVM> displayedNodes, bool isBridalinUser)
        {
            var rootVm = new ArchiveNodeSettingsVM(root, isBridalinUser);
            var map = new Dictionary<ArchiveNodeVM, ArchiveNodeSettingsVM> { [root] = rootVm };
            foreach (var node in displayedNodes.Where(n => n != root))
                map[node] = new ArchiveNodeSettingsVM(node, isBridalinUser);

            // Pre-order of the full tree, so parents come before their children and siblings keep
            // their order.
            foreach (var node in PreOrder(root).Where(n => n != root && map.ContainsKey(n)))
            {
                var ancestor = node.Parent;
                while (ancestor != null && !map.ContainsKey(ancestor))
                    ancestor = ancestor.Parent;
                var parentVm = map[ancestor ?? root];
                var vm = map[node];
                vm._parent = parentVm;
                parentVm._displayedChildren = parentVm._displayedChildren.Add(vm);
            }

            return rootVm;
        }

        private static IEnumerable<ArchiveNodeVM> PreOrder(ArchiveNodeVM node)
        {
            yield return node;
            foreach (var child in node.Children ?? ImmutableList<ArchiveNodeVM>.Empty)
                foreach (var n in PreOrder(child))
                    yield return n;
        }

        public ArchiveNodeVM Node { get; }

        public ArchiveNodeSettingsVM Parent
        {
            get => _parent;
            private set => SetProperty(ref _parent, value);
        }

        public ImmutableArray<ArchiveNodeSettingsVM> DisplayedChildren
        {
            get => _displayedChildren;
            private set => SetProperty(ref _displayedChildren, value);
        }

        public bool IsNewlyAddedNode
        {
            get => _isNewlyAddedNode;
            set => SetProperty(ref _isNewlyAddedNode, value);
        }

        /// <summary>
        /// The node types this node may have below its parent, with their names; the special
        /// document folders of a supplier only for Bridalin users.
        /// </summary>
        public List<Tuple<ArchiveNodeTyp, string>> ListArchiveNodeTyp
            => Enum.GetValues(typeof(ArchiveNodeTyp)).Cast<ArchiveNodeTyp>()
                   .Where(t => ArchiveNodePoco.CanBeSubNodeOf(t, Parent?.Node.Poco))
                   .Where(t => _isBridalinUser || !ArchiveNodePoco.SubRekoLiefArchiveNodeTypes.ContainsKey(t))
                   .Select(t => Tuple.Create(t, ArchiveNodePoco.SubRekoLiefArchiveNodeTypes.TryGetValue(t, out var name) ? name : t.ToString()))
                   .ToList();

        /// <summary>
        /// Hangs this node below parent, right after afterSibling (first with null), in the
        /// displayed tree and in the full tree.
        /// </summary>
        public void AddAsChild(ArchiveNodeSettingsVM parent, ArchiveNodeSettingsVM afterSibling)
        {
            var displayIndex = afterSibling == null ? 0 : parent.DisplayedChildren.IndexOf(afterSibling) + 1;
            parent.DisplayedChildren = parent.DisplayedChildren.Insert(displayIndex, this);
            Parent = parent;

            // In the full tree the node goes right after the sibling's top node below parent, or
            // first when there is no sibling.
            var children = parent.Node.Children ?? ImmutableList<ArchiveNodeVM>.Empty;
            var index = 0;
            if (afterSibling != null)
            {
                var siblingTop = afterSibling.Node;
                while (siblingTop.Parent != null && siblingTop.Parent != parent.Node)
                    siblingTop = siblingTop.Parent;
                index = children.IndexOf(siblingTop) + 1;
            }
            Node.ParentSet(parent.Node);
            parent.Node.ChildrenSetUpdatePoco(children.Insert(index, Node));
            RaisePropertyChanged(nameof(ListArchiveNodeTyp));
        }

        /// <summary>
        /// Takes this node out of its parent, in the displayed tree and in the full tree.
        /// </summary>
        public void Remove()
        {
            var parent = Parent;
            if (parent == null)
                return;

            parent.DisplayedChildren = parent.DisplayedChildren.Remove(this);
            Parent = null;

            var fullParent = Node.Parent;
            if (fullParent != null)
                fullParent.ChildrenSetUpdatePoco(fullParent.Children.Remove(Node));
            Node.ParentSet(null);
        }
    }
}
