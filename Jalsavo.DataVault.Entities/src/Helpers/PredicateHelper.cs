using System.Linq.Expressions;
using System.Reflection;

namespace Jalsavo.DataVault.Entities.Helpers;

public static class PredicateHelper
{
    /// <summary>
    /// Rewrites a filter written against TEntity so it runs against TDto, keeping the parameter
    /// name.
    /// </summary>
    public static Expression<Func<TDto, bool>> ConvertBooleanExpression<TEntity, TDto>(Expression<Func<TEntity, bool>> expression)
    {
        // Create a new parameter for DTO (same name as entity parameter)
        var newParam = Expression.Parameter(typeof(TDto), expression.Parameters[0].Name);

        // Replace the entity parameter with the DTO parameter in the expression
        return Expression.Lambda<Func<TDto, bool>>(new ReplaceVisitor(expression.Parameters[0], newParam).Visit(expression.Body), newParam);
    }

    /// <summary>
    /// Same rewrite as ConvertBooleanExpression for selectors that return object, such as sort
    /// keys.
    /// </summary>
    public static Expression<Func<TDto, object>> ConvertObjectExpression<TEntity, TDto>(Expression<Func<TEntity, object>> expression)
    {
        // Create a new parameter for DTO (same name as entity parameter)
        var newParam = Expression.Parameter(typeof(TDto), expression.Parameters[0].Name);

        // Replace the entity parameter with the DTO parameter in the expression
        return Expression.Lambda<Func<TDto, object>>(new ReplaceVisitor(expression.Parameters[0], newParam).Visit(expression.Body), newParam);
    }

    // Visitor class to replace parameter
    private class ReplaceVisitor(ParameterExpression oldParam, ParameterExpression newParam) : ExpressionVisitor
    {
        private readonly ParameterExpression _oldParam = oldParam;
        private readonly ParameterExpression _newParam = newParam;

        protected override Expression VisitParameter(ParameterExpression node)
        {
            return node == _oldParam ? _newParam : base.VisitParameter(node);
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            // Only members read directly off the lambda parameter are rebound; deeper chains reach
            // here again through the base visit.
            if (node.Expression != _oldParam)
            {
                return base.VisitMember(node);
            }

            // Rebind the MemberExpression using the new parameter
            var newExpr = Visit(node.Expression);
            // Matches by name alone, so TDto must expose a member with the same name or First
            // throws; a member of a different type makes MakeMemberAccess throw later.
            var newMember = _newParam.Type.GetMember(node.Member.Name).First();
            return Expression.MakeMemberAccess(newExpr, newMember);
        }
    }
}
