// Stand-in for Prism's PropertyObserver (the Prism library is not served by the package registry here): only what ObservesProperty needs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Prism.Commands
{
    /// <summary>
    /// Watches every link of a member path such as Service.Details.IsConnected. When a link
    /// changes, the links after it are re-attached to the new objects and the action runs.
    /// </summary>
    internal sealed class PropertyObserver
    {
        private readonly MemberInfo member;
        private readonly PropertyObserver next;
        private readonly Action onChanged;
        private INotifyPropertyChanged source;

        private PropertyObserver(MemberInfo member, PropertyObserver next, Action onChanged)
        {
            this.member = member;
            this.next = next;
            this.onChanged = onChanged;
        }

        public static void Observe(Expression body, Action onChanged)
        {
            var members = new Stack<MemberInfo>();
            var expression = body;
            while (expression is MemberExpression memberExpression)
            {
                members.Push(memberExpression.Member);
                expression = memberExpression.Expression;
            }

            if (members.Count == 0 || (expression != null && !(expression is ConstantExpression)))
            {
                throw new NotSupportedException("Only a member path such as () => Property or () => A.B.Property can be observed.");
            }

            // The stack holds the path root first; the chain is built from its last link back.
            var path = members.ToArray();
            PropertyObserver first = null;
            for (var i = path.Length - 1; i >= 0; i--)
            {
                first = new PropertyObserver(path[i], first, onChanged);
            }

            var root = (expression as ConstantExpression)?.Value;
            first.Attach(root);
        }

        /// <summary>
        /// Listens on owner for this link's member, and hands the member's current value on to the
        /// next link. A null owner simply leaves the rest of the path detached.
        /// </summary>
        private void Attach(object owner)
        {
            if (source != null)
            {
                source.PropertyChanged -= OnPropertyChanged;
            }

            source = owner as INotifyPropertyChanged;
            if (source != null)
            {
                source.PropertyChanged += OnPropertyChanged;
            }

            next?.Attach(owner == null && !IsStatic ? null : GetValue(owner));
        }

        private bool IsStatic =>
            member is PropertyInfo property ? property.GetGetMethod(true)?.IsStatic == true : (member as FieldInfo)?.IsStatic == true;

        private object GetValue(object owner)
        {
            switch (member)
            {
                case PropertyInfo property:
                    return property.GetValue(owner);
                case FieldInfo field:
                    return field.GetValue(owner);
                default:
                    return null;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Name)
            {
                next?.Attach(GetValue(sender));
                onChanged();
            }
        }
    }
}
