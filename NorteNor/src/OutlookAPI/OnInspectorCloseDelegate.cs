/*
 * Callback signature that takes a single Guid and returns nothing.
 */
using System;

namespace NorteNor.OutlookAPI
{
    public delegate void OnInspectorCloseDelegate(Guid id);
}
