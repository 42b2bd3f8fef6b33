using Autofac;
using VALNOTEC.Core.Models;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 范类教材信息档
    /// </summary>
    public abstract class MaterialViewModel<T> : MaterialViewModel where T : MaterialDto
    {
        public MaterialViewModel(ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {
        }

        public new T Material
        {
            // Returns null when the stored material is not a T.
            get => base.Material as T;
            set
            {
                if(Equals(Material, value))
                    return;
                // The base setter is used so both the base and the typed property stay on one
                // field.
                base.Material = value;
                this.OnPropertyChanged();
            }
        }
    }
}
