/*
 * Root node of a node tree that carries a private context and a dispatcher for code inside the
 * assembly.
 */
using System;
using Cysavan.Net;
using Cysavan.Net.Data;
using Cysavan.Net.Internal;
using Cysavan.Net.Threading;

namespace Cysavan.Net.Ui
{
    class RootNode : Node
    {
        internal readonly IDispatcher _dispatcher;
        internal readonly PrivateContext _privateContext;

        public RootNode(PrivateContext privateContext, IDispatcher dispatcher) : base()
        {
            // The dispatcher is mandatory; the private context is stored without a null check.
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            _privateContext = privateContext;
            _dispatcher = dispatcher;
        }
    }
}
