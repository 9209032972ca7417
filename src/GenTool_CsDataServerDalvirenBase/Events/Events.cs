/*
 * Raises the domain's events. The multicast raisers take a snapshot of the subscriber list and
 * call each subscriber on its own. If a subscriber throws, the error is traced and delivery goes
 * on to the next one. The domain extension forwards to BaseDomain, which holds messages back while
 * DelayMessageEvent is set. The two On... helpers call their delegate directly, without this
 * isolation.
 */
using System;
using GenTool_CsDataServerDalvirenBase.Impl;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GenTool_CsDataServerDalvirenBase.Events
{
  [Serializable]
  [System.Runtime.InteropServices.ComVisible( false )]
  static class Events
  {
    /// <summary>
    /// The domain must be a BaseDomain, or the cast throws InvalidCastException. Note that the
    /// argument order differs from the three-argument overload below.
    /// </summary>
    internal static void FireMessageEvent( this IDomain domain, IMessage msg, Object sender )
    {
      ((BaseDomain)domain).FireMessageEvent( msg, sender );
    }

    /// <summary>
    /// A null handler means there are no subscribers, so nothing is called.
    /// </summary>
    internal static void FireMessageEvent( MessageReceiver handler, Object sender, IMessage msg )
    {
      if (handler != null)
      {
        // GetInvocationList returns a separate array, so subscribers added or removed during
        // delivery do not change this pass.
        Delegate[] invocationList = handler.GetInvocationList();
        foreach (Delegate invocation in invocationList)
        {
          MessageReceiver messageReceiver = (MessageReceiver)invocation;
          try
          {
            messageReceiver(sender, msg);
          }
          catch (Exception e)
          {
            // The exception is traced under the CSAPI error source and swallowed, so the caller
            // never sees it.
            Component.Tracer.TraceEvent( System.Diagnostics.TraceEventType.Error, (int)ErrorSource.CSAPI, "Error while calling a MessageReceiver: {0}", e );
          }
        } // iterate over invocationList
      } // if handler is not null
    }

    /// <summary>
    /// Uses the same per-subscriber isolation as FireMessageEvent; BaseDomain calls this for
    /// ReadOnly, BaseDir and its other properties.
    /// </summary>
    internal static void RaisePropertyChanged( PropertyChangedEventHandler handler, Object sender, PropertyChangedEventArgs eventArgs )
    {
      if (handler != null)
      {
        Delegate[] invocationList = handler.GetInvocationList();
        foreach (Delegate invocation in invocationList)
        {
          PropertyChangedEventHandler eventHandler = (PropertyChangedEventHandler)invocation;
          try
          {
            eventHandler(sender, eventArgs);
          }
          catch (Exception e)
          {
            Component.Tracer.TraceEvent( System.Diagnostics.TraceEventType.Error, (int)ErrorSource.CSAPI, "Error while calling a PropertyChangedEventHandler: {0}", e );
          }
        } // iterate over invocationList
      } // if handler is not null
    }

    internal static void RaiseCollectionChanged( NotifyCollectionChangedEventHandler handler, Object sender, NotifyCollectionChangedEventArgs eventArgs )
    {
      if (handler != null)
      {
        Delegate[] invocationList = handler.GetInvocationList();
        foreach (Delegate invocation in invocationList)
        {
          NotifyCollectionChangedEventHandler eventHandler = (NotifyCollectionChangedEventHandler)invocation;
          try
          {
            eventHandler(sender, eventArgs);
          }
          catch (Exception e)
          {
            Component.Tracer.TraceEvent( System.Diagnostics.TraceEventType.Error, (int)ErrorSource.CSAPI, "Error while calling a NotifyCollectionChangedEventHandler: {0}", e );
          }
        } // iterate over invocationList
      } // if handler is not null
    }

    /// <summary>
    /// Calls the multicast delegate as a whole, so an exception from one subscriber reaches the
    /// caller and skips the subscribers after it.
    /// </summary>
    internal static void OnListPropertyChanged( ListPropertyChanged handler, Object sender, Object obj, ChangeType change )
    {
      if (handler != null)
      {
        handler(sender, obj, change);
      }
    }

    /// <summary>
    /// Uses the same direct call as OnListPropertyChanged and passes the previous value to the
    /// handler.
    /// </summary>
    internal static void OnPropertyChanged( PropertyChanged handler, Object sender, Object oldValue )
    {
      if (handler != null)
      {
        handler(sender, oldValue);
      }
    }

  }
}
