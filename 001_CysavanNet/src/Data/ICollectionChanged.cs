/*
 * Internal contract for types that raise CollectionChanged with DataSourceChangeEventArgs
 * describing a change.
 */
using System;

namespace Cysavan.Net.Data
{
    internal interface ICollectionChanged
    {
        event EventHandler<DataSourceChangeEventArgs> CollectionChanged;
    }
}
