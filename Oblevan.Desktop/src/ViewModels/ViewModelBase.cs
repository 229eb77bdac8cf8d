/*
 * Abstract base giving view models ObservableObject's property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Oblevan.Desktop.ViewModels;

public abstract class ViewModelBase : ObservableObject;
