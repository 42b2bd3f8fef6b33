/*
 * Extension methods that activate or deactivate a Caliburn.Micro conductor's items strictly one
 * after another, awaiting each call before starting the next.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace SunTaiLibrary
{
    /// <summary>
    /// Caliburn.Micro导体的扩展方法
    /// </summary>
    public static class ConductorExtension
    {
        /// <summary>
        /// 依次激活多个项
        /// </summary>
        public static async Task ActivateManyAsync(this IConductor conductor, IEnumerable<object> items, CancellationToken cancellationToken = default)
        {
            // The items are copied into an array first, so activation that changes the source
            // sequence cannot break this loop.
            foreach (var item in items.ToArray())
            {
                await conductor.ActivateItemAsync(item, cancellationToken);
            }
        }

        /// <summary>
        /// 停用全部子项，close为true时同时关闭（从导体移除）
        /// </summary>
        public static async Task DeactivateAllAsync(this IConductor conductor, bool close, CancellationToken cancellationToken = default)
        {
            // The children are copied first because closing an item removes it from the
            // conductor's collection while the loop is still running.
            foreach (var item in conductor.GetChildren().Cast<object>().ToArray())
            {
                await conductor.DeactivateItemAsync(item, close, cancellationToken);
            }
        }
    }
}
