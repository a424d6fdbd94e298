/*
 * Immutable event data describing a change to a data source: which action occurred, the
 * IDataAccessor element involved and an integer position, all fixed at construction and exposed
 * through read-only properties.
 */
using System;
 
 namespace Cysavan.Net.Data
 {
     public sealed class DataSourceChangeEventArgs : EventArgs
     {
         private readonly DataSourceChangeAction action;
         private readonly IDataAccessor element;
         private readonly int position;
 
         /// <summary>
         /// No argument is checked, so element may be null and position may be any int, including a
         /// negative one.
         /// </summary>
         public DataSourceChangeEventArgs(DataSourceChangeAction action, IDataAccessor element, int position)
         {
             this.action = action;
             this.element = element;
             this.position = position;
         }
 
         public IDataAccessor Element
         {
             get { return element; }
         }
 
         public int Position
         {
             get { return position; }
         }
 
         public DataSourceChangeAction Action
         {
             get { return action; }
         }
     }
 
     public enum DataSourceChangeAction
     {
         Add,
         Remove,
         Move,
         Refresh
     }
 }
