/*
 * Provides a fluent type switch. On wraps a value, and each chained Case runs its action when the
 * runtime type of the value can be assigned to TTarget. Only the first matching Case runs. Default
 * runs only if no Case matched.
 */
using System;

namespace FenroZo.Code.Helpers {

    public static class TypeSwitch {

        public static Switch<TSource> On<TSource>(TSource value) {
            return new Switch<TSource>(value);
        }

        public class Switch<TSource> {
            private TSource value;
            private bool handled;

            internal Switch(TSource value) {
                this.value = value;
            }

            public Switch<TSource> Case<TTarget>(Action<TTarget> action)
                where TTarget : TSource {
                if (!handled) {
                    // Uses the runtime type, not TSource. A null value makes GetType throw here.
                    Type SourceType = this.value.GetType();
                    Type TargetType = typeof(TTarget);
                    if (TargetType.IsAssignableFrom(SourceType)) {
                        // The cast goes through object because a generic TSource cannot be cast
                        // straight to TTarget.
                        action((TTarget)(object)this.value);
                        this.handled = true;
                    }
                }

                return this;
            }

            public void Default(Action<TSource> action) {
                if (!handled) action(this.value);
            }
        }

    }

}
