/*
 * Holds sort settings for a query: a direction and the name of a property on T. The name can be
 * set from a lambda, and SortFunc turns it back into a key selector that uses reflection.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using GarnoTec.ClientCore.Util;

namespace GarnoTec.ClientCore.Models;

public class FilterBase<T> : ISearchQuery<T>
{
    public bool IsDesc { get; set; }
    public string SortField { get; set; }

    public Expression<Func<T, IComparable>> SortFieldExpression
    {
        set
        {
            // A value-type member comes boxed (x => (IComparable)x.Count), so the member is
            // the operand of that conversion.
            MemberExpression body = (MemberExpression)(value.Body is UnaryExpression boxed ? boxed.Operand : value.Body);
            SortField = body.Member.Name;
        }
    }

    public Func<T, IComparable> SortFunc
    {
        get
        {
            // With no sort field there is no key selector, and callers receive null.
            if (string.IsNullOrEmpty(SortField))
            {
                return null;
            }
            PropertyInfo field = typeof(T).GetProperty(SortField);
            // The PropertyInfo is looked up once per getter read and captured, so repeated calls
            // on the returned delegate reuse it.
            return (T obj) => (IComparable)field.GetValue(obj);
        }
    }
}
