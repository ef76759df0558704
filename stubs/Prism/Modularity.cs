// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity, MefExtensions.Modularity and ViewModel (not served by any registry here): the members this program calls.
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}

namespace Microsoft.Practices.Prism.MefExtensions.Modularity
{
    /// <summary>Exports a module class as an <see cref="Microsoft.Practices.Prism.Modularity.IModule"/>.</summary>
    [MetadataAttribute, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleExportAttribute : ExportAttribute
    {
        public ModuleExportAttribute(Type moduleType) : base(typeof(Microsoft.Practices.Prism.Modularity.IModule))
        {
            ModuleName = moduleType.Name;
            ModuleType = moduleType;
        }

        public string ModuleName { get; private set; }

        public Type ModuleType { get; private set; }
    }
}

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // Casts without checks: a body that is not a member access throws
            // InvalidCastException, and a field passes, where Prism throws ArgumentException for
            // both.
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
