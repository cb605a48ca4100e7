using System.ComponentModel;
using System.Windows.Media;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls.Docking;

namespace TalteLio.Infrastructure
{
  /// <summary>
  /// Base of the view models shown as docking windows in the main region. The region's adapter
  /// asks each one for its kind of window, hands it its window through Initialize, and titles the
  /// window from Title and ImageSource.
  /// </summary>
  public abstract class DockingItemViewModelBase : INotifyPropertyChanged, IDockingWindowItem
  {
    private string _title;
    private ImageSource _imageSource;
    private DockingWindow _dockingWindow;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Title
    {
      get { return _title; }
      set
      {
        _title = value;
        NotifyPropertyChanged("Title");
      }
    }

    public ImageSource ImageSource
    {
      get { return _imageSource; }
      set
      {
        _imageSource = value;
        NotifyPropertyChanged("ImageSource");
      }
    }

    protected void NotifyPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Called once the docking window showing this view model has been created.
    /// </summary>
    public virtual void Initialize(DockingWindow dockingWindow, object item)
    {
      _dockingWindow = dockingWindow;
    }

    /// <summary>
    /// The kind of docking window this view model is shown in.
    /// </summary>
    public virtual DockingWindowItemType GetDockingWindowItemType(object item)
    {
      return DockingWindowItemType.Document;
    }

    /// <summary>
    /// Closes the docking window showing this view model.
    /// </summary>
    public void Close()
    {
      if (_dockingWindow != null)
        _dockingWindow.Close();
    }
  }
}
