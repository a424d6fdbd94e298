/*
 * Presents the root node's direct children as Row objects, each wrapped with the context's layout.
 * Count reads the live child list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The rows at the top of the tree (groups included), filtered or not.
    /// </summary>
    public sealed class NodeCollection : IEnumerable<Row>
    {
        private readonly PrivateContext _context;

        internal NodeCollection(PrivateContext context)
        {
            _context = context;
        }

        public int Count
        {
            get { return _context.Root.children.Count; }
        }

        public IEnumerator<Row> GetEnumerator()
        {
            // Walks the ToArray result rather than the child list itself, and builds a new Row for
            // every node on each pass.
            foreach (Node node in _context.Root.children.ToArray())
                yield return new Row(node, _context.Layout);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
