/*
 * Declares the callback signatures for message, property and list change notifications; the list
 * callback also receives a ChangeType telling whether an item was added, removed or changed.
 */
using System;
using System.Runtime.InteropServices;

namespace GenTool_CsDataServerDalvirenBase.Events {
  [ComVisible(false)]
  public delegate void MessageReceiver(object sender, IMessage msg);

  [ComVisible(false)]
  public delegate void PropertyChanged(object sender, object oldValue);

  [ComVisible(false)]
  public delegate void ListPropertyChanged(object sender, object oldValue, ChangeType change);

  [Guid("1C80E14B-2D20-462d-A5FE-F43BF0BF08B2")]
  public enum ChangeType {
    added,
    removed,
    changed,
  }
}
