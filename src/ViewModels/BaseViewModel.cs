/*
 * Gives view models change notification and an empty, overridable disposal hook.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace UapkiClient.ViewModels {
    public class BaseViewModel : ObservableObject, IDisposable {

        internal object? dialogResult;

        public virtual void Dispose() { }
    }
}
