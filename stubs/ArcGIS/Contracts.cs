// Stands in for ArcGIS Pro's add-in framework (the host program): only the members the add-in calls.
using System.ComponentModel;
using System.Linq.Expressions;

namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            NotifyPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }

    /// <summary>The add-in's module, created and initialized by the host.</summary>
    public abstract class Module : PropertyChangedBase
    {
        protected internal virtual bool Initialize() => true;

        protected internal virtual bool CanUnload() => true;

        protected internal virtual void Uninitialize()
        {
        }
    }

    public abstract class Button
    {
        protected internal virtual void OnClick()
        {
        }
    }

    /// <summary>A page of a property sheet, such as the options.</summary>
    public abstract class Page : PropertyChangedBase
    {
        public bool IsModified { get; protected set; }

        protected internal virtual Task InitializeAsync() => Task.CompletedTask;

        protected internal virtual Task CommitAsync() => Task.CompletedTask;

        protected internal virtual void Uninitialize()
        {
        }
    }

    /// <summary>What the host reads for the add-in's licensing entry.</summary>
    public interface IExtensionConfig
    {
        string Message { get; set; }
        string ProductName { get; set; }
        ExtensionState State { get; set; }
    }

    public enum ExtensionState
    {
        Enabled,
        Disabled,
        Unavailable,
    }
}
