// Stand-in for the vendor's queryable data view (Syncfusion.SfDataGrid.XForms): a data view that
// reads each column's value through an expression built for the mapping name. Paths it cannot
// build an expression for (indexers such as Values[DefQty]) give null, and are then read through
// the view's property access provider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Syncfusion.Data;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridQueryableCollectionViewWrapper : CollectionViewAdv
    {
        private readonly Type itemType;

        public GridQueryableCollectionViewWrapper(IEnumerable source, SfDataGrid grid)
            : base(source)
        {
            itemType = source?.GetType().GetInterfaces().Concat(new[] { source.GetType() })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?
                .GetGenericArguments()[0] ?? typeof(object);
        }

        /// <summary>
        /// An expression (name, record) => value for a property or dotted path of the item type;
        /// null when the path has an indexer or a step the type lacks.
        /// </summary>
        public virtual Expression<Func<string, object, object>> GetExpressionFunc(string propertyName, DataOperation operation = DataOperation.Default, DataReflectionMode reflectionMode = DataReflectionMode.Default)
        {
            if (string.IsNullOrEmpty(propertyName) || propertyName.Contains("["))
                return null;

            var name = Expression.Parameter(typeof(string), "propertyName");
            var record = Expression.Parameter(typeof(object), "record");
            var steps = propertyName.Split('.');
            var body = Read(Expression.Convert(record, itemType), steps, 0);
            return body == null ? null : Expression.Lambda<Func<string, object, object>>(body, name, record);
        }

        protected override Func<object, object> GetValueReader(string propertyName)
        {
            var expression = GetExpressionFunc(propertyName);
            if (expression == null)
                return null;
            var read = expression.Compile();
            return record => read(propertyName, record);
        }

        private static Expression Read(Expression instance, string[] steps, int index)
        {
            if (index == steps.Length)
                return Expression.Convert(instance, typeof(object));
            var property = instance.Type.GetProperty(steps[index]);
            if (property == null || property.GetIndexParameters().Length > 0)
                return null;
            var inner = Read(Expression.Property(instance, property), steps, index + 1);
            if (inner == null || instance.Type.IsValueType)
                return inner;
            // A null step gives null instead of throwing.
            return Expression.Condition(Expression.Equal(instance, Expression.Constant(null, instance.Type)), Expression.Constant(null, typeof(object)), inner);
        }
    }
}
