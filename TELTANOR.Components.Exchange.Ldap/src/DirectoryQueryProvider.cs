/*
 * Turns LINQ predicates over directory objects into DirectoryFilter trees and runs them.
 * CreateQuery and Execute both start from the outer call, such as Where or Any with a quoted
 * lambda, and walk its body. Comparisons become equality, negation or range filters, && and ||
 * become And and Or, and string Contains, StartsWith, EndsWith and Equals become substring or
 * equality filters. Properties map to attributes through their DirectoryAttributeTag, while
 * captured variables and parameterless calls are evaluated on the spot for the match text.
 * CreateQuery ANDs the result onto the stored filter; Execute also adds the hidden rule and
 * searches.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace TELTANOR.Components.Exchange.Ldap {
    /// <summary>
    /// Holds the queryable it was created for. Its filter and naming context are the base that
    /// every new query or execution builds on.
    /// </summary>
    public class DirectoryQueryProvider : IQueryProvider {
        public DirectoryQueryProvider(IDirectoryObjectQueryable queryable) {
            Queryable = queryable;
        }

        private IDirectoryObjectQueryable Queryable {
            get;
        }

        #region Creation

        /// <summary>
        /// Handles only a method call with two arguments whose second is a quoted lambda, the shape
        /// Queryable.Where, Any or Count with a predicate produce. For q.Where(r =&gt; r.Phone ==
        /// "123") the body is a BinaryExpression and goes to the binary overload. A body that is a
        /// call declared on string, such as r.EmailAddress.StartsWith("a"), goes to the method-call
        /// overload. Any other shape, including Any() with no predicate, returns null.
        /// </summary>
        private DirectoryFilter CreateDirectoryFilter(Expression expression) {
            DirectoryFilter directoryFilter = default;

            if (expression is MethodCallExpression methodCallExpression) {
                if (methodCallExpression.Arguments.Count == 2) {
                    // Queryable operators wrap the lambda in Expression.Quote, which shows up here
                    // as a UnaryExpression.
                    if (methodCallExpression.Arguments[1] is UnaryExpression unaryExpression) {
                        if (unaryExpression.Operand is LambdaExpression lambdaExpression) {
                            if (lambdaExpression.Body is BinaryExpression binaryExpression) {
                                directoryFilter = CreateDirectoryFilter(binaryExpression);
                            } else if (lambdaExpression.Body is MethodCallExpression combinedMethodCallExpression) {
                                if (combinedMethodCallExpression.Method.DeclaringType == typeof(string)) {
                                    directoryFilter = CreateDirectoryFilter(combinedMethodCallExpression);
                                }
                            }
                        }
                    }
                }
            }

            return directoryFilter;
        }

        /// <summary>
        /// Comparison nodes go to CreateSimpleDirectoryFilter, and &amp;&amp; and || recurse into
        /// both sides. A side that is neither a binary node nor a method call, such as a bare bool
        /// property, leaves that side null. That node then ends in NotSupportedException, as do all
        /// other operators, such as &lt; or &gt;.
        /// </summary>
        private DirectoryFilter CreateDirectoryFilter(BinaryExpression binaryExpression) {
            if (binaryExpression.NodeType == ExpressionType.Equal || binaryExpression.NodeType == ExpressionType.NotEqual || binaryExpression.NodeType == ExpressionType.GreaterThanOrEqual || binaryExpression.NodeType == ExpressionType.LessThanOrEqual) {
                return CreateSimpleDirectoryFilter(binaryExpression);
            }

            if (binaryExpression.NodeType == ExpressionType.AndAlso || binaryExpression.NodeType == ExpressionType.OrElse) {
                DirectoryFilter leftDirectoryFilter, rightDirectoryFilter;
                if (binaryExpression.Left is BinaryExpression leftBinaryExpression) {
                    leftDirectoryFilter = CreateDirectoryFilter(leftBinaryExpression);
                } else if (binaryExpression.Left is MethodCallExpression leftMethodCallExpression) {
                    leftDirectoryFilter = CreateDirectoryFilter(leftMethodCallExpression);
                } else {
                    leftDirectoryFilter = null;
                }

                if (binaryExpression.Right is BinaryExpression rightBinaryExpression) {
                    rightDirectoryFilter = CreateDirectoryFilter(rightBinaryExpression);
                } else if (binaryExpression.Right is MethodCallExpression rightMethodCallExpression) {
                    rightDirectoryFilter = CreateDirectoryFilter(rightMethodCallExpression);
                } else {
                    rightDirectoryFilter = null;
                }

                // Both sides must have produced a filter. A string method call the method-call
                // overload could not translate returns null and falls through to the exception.
                if ((leftDirectoryFilter != null) && (rightDirectoryFilter != null)) {
                    if (binaryExpression.NodeType == ExpressionType.AndAlso) {
                        return DirectoryFilter.And(leftDirectoryFilter, rightDirectoryFilter);
                    }

                    if (binaryExpression.NodeType == ExpressionType.OrElse) {
                        return DirectoryFilter.Or(leftDirectoryFilter, rightDirectoryFilter);
                    }
                }
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Translates a string method called on a directory object's property, e.g.
        /// r.EmailAddress.Contains("smith"). The argument must be a string constant or a captured
        /// variable. Anything else, or a method other than Contains, StartsWith, EndsWith or
        /// Equals, returns null. Mail, telephone and fax also match proxyAddresses entries with the
        /// SMTP: or EUM: prefix, so a value held only as a proxy address is found too.
        /// </summary>
        private DirectoryFilter CreateDirectoryFilter(MethodCallExpression methodCallExpression) {

            if (methodCallExpression.Object is MemberExpression directoryMemberExpression) {
                // Excludes calls on captured strings, whose member is declared on a closure rather
                // than on a DirectoryObject type.
                if (typeof(DirectoryObject).IsAssignableFrom(directoryMemberExpression.Member.DeclaringType)) {
                    KnownDirectoryAttribute? valueDirectoryAttribute = GetDirectoryAttribute(directoryMemberExpression);

                    string matchValue;
                    if ((methodCallExpression.Arguments[0] is ConstantExpression argumentConstantExpression) && argumentConstantExpression.Type == typeof(string)) {
                        matchValue = (string)argumentConstantExpression.Value;
                    } else if (methodCallExpression.Arguments[0] is MemberExpression argumentMemberExpression) {
                        // A captured local arrives as a field access on a closure object and is
                        // evaluated by GetConstantValue.
                        matchValue = GetConstantValue(argumentMemberExpression);
                    } else {
                        matchValue = null;
                    }

                    if (matchValue != null) {
                        if (methodCallExpression.Method.Name == "Contains") {
                            // For "smith" this gives an OR of a substring match on mail and a
                            // proxyAddresses match against SMTP:*smith*. Only the match text goes
                            // through LdapEscape; the prefix and * wildcards added around it do
                            // not, and Equal receives false for that pattern.
                            if (valueDirectoryAttribute == KnownDirectoryAttribute.Mail) {
                                string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                                return DirectoryFilter.Or(DirectoryFilter.Contains(valueDirectoryAttribute.Value, matchValue), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"SMTP:*{escapedMatchValue}*", false));
                            }

                            // The EUM: patterns end in ;* so the number may be followed by a
                            // semicolon and more text in the proxy value. For Contains("555") the
                            // pattern is EUM:*555*;*.
                            if ((valueDirectoryAttribute == KnownDirectoryAttribute.TelephoneNumber) || (valueDirectoryAttribute == KnownDirectoryAttribute.FacsimileTelephoneNumber)) {
                                string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                                return DirectoryFilter.Or(DirectoryFilter.Contains(valueDirectoryAttribute.Value, matchValue), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"EUM:*{escapedMatchValue}*;*", false));
                            }

                            // Other attributes get a plain substring filter with no proxy
                            // alternative.
                            return DirectoryFilter.Contains(valueDirectoryAttribute.Value, matchValue);
                        }

                        // Same three-way split as Contains, with the wildcard only after the text:
                        // StartsWith("j") on mail adds SMTP:j* for proxyAddresses.
                        if (methodCallExpression.Method.Name == "StartsWith") {
                            if (valueDirectoryAttribute == KnownDirectoryAttribute.Mail) {
                                string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                                return DirectoryFilter.Or(DirectoryFilter.StartsWith(valueDirectoryAttribute.Value, matchValue), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"SMTP:{escapedMatchValue}*", false));
                            }

                            if ((valueDirectoryAttribute == KnownDirectoryAttribute.TelephoneNumber) || (valueDirectoryAttribute == KnownDirectoryAttribute.FacsimileTelephoneNumber)) {
                                string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                                return DirectoryFilter.Or(DirectoryFilter.StartsWith(valueDirectoryAttribute.Value, matchValue), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"EUM:{escapedMatchValue}*;*", false));
                            }

                            return DirectoryFilter.StartsWith(valueDirectoryAttribute.Value, matchValue);
                        }

                        // EndsWith puts the wildcard before the text, e.g. SMTP:*.org. For phone
                        // numbers the ;* suffix still follows the text.
                        if (methodCallExpression.Method.Name == "EndsWith") {
                            if (valueDirectoryAttribute == KnownDirectoryAttribute.Mail) {
                                string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                                return DirectoryFilter.Or(DirectoryFilter.EndsWith(valueDirectoryAttribute.Value, matchValue), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"SMTP:*{escapedMatchValue}", false));
                            }

                            if ((valueDirectoryAttribute == KnownDirectoryAttribute.TelephoneNumber) || (valueDirectoryAttribute == KnownDirectoryAttribute.FacsimileTelephoneNumber)) {
                                string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                                return DirectoryFilter.Or(DirectoryFilter.EndsWith(valueDirectoryAttribute.Value, matchValue), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"EUM:*{escapedMatchValue};*", false));
                            }

                            return DirectoryFilter.EndsWith(valueDirectoryAttribute.Value, matchValue);
                        }

                        // Equals uses exact patterns with no wildcard around the text, apart from
                        // the trailing ;* on EUM: entries.
                        if (methodCallExpression.Method.Name == "Equals") {
                            if (valueDirectoryAttribute == KnownDirectoryAttribute.Mail) {
                                string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                                return DirectoryFilter.Or(DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"SMTP:{escapedMatchValue}", false));
                            }

                            if ((valueDirectoryAttribute == KnownDirectoryAttribute.TelephoneNumber) || (valueDirectoryAttribute == KnownDirectoryAttribute.FacsimileTelephoneNumber)) {
                                string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                                return DirectoryFilter.Or(DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"EUM:{escapedMatchValue};*", false));
                            }

                            return DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true);
                        }
                    }
                }
            }

            // A null result makes CreateQuery and the && / || handling throw
            // NotSupportedException.
            return default;
        }

        /// <summary>
        /// Builds one comparison filter from an attribute side and a value side, in either order:
        /// r.Phone == "1" and "1" == r.Phone give the same filter. The left side is read first, and
        /// the right side fills in whichever of attribute or value is still missing. If either
        /// stays null, as when comparing with null or comparing two properties, the method throws
        /// NotSupportedException. It also throws for &gt;= or &lt;= on mail, telephone or fax.
        /// </summary>
        private DirectoryFilter CreateSimpleDirectoryFilter(BinaryExpression binaryExpression) {
            if (binaryExpression.NodeType == ExpressionType.Equal || binaryExpression.NodeType == ExpressionType.NotEqual || binaryExpression.NodeType == ExpressionType.GreaterThanOrEqual || binaryExpression.NodeType == ExpressionType.LessThanOrEqual) {
                KnownDirectoryAttribute? valueDirectoryAttribute;
                string matchValue;
                if (binaryExpression.Left is MemberExpression leftMemberExpression) {
                    // A member declared on a DirectoryObject type is a queryable property. Any
                    // other member, typically a captured local, is evaluated for its value.
                    if (typeof(DirectoryObject).IsAssignableFrom(leftMemberExpression.Member.DeclaringType)) {
                        valueDirectoryAttribute = GetDirectoryAttribute(leftMemberExpression);
                        matchValue = null;
                    } else {
                        valueDirectoryAttribute = default;
                        matchValue = GetConstantValue(leftMemberExpression);
                    }
                } else if (binaryExpression.Left is ConstantExpression leftConstantExpression) {
                    valueDirectoryAttribute = default;
                    matchValue = leftConstantExpression?.Value?.ToString();
                } else if (binaryExpression.Left is UnaryExpression leftUnaryExpression) {
                    if (leftUnaryExpression.Operand is MemberExpression unaryMemberExpression) {
                        if (typeof(DirectoryObject).IsAssignableFrom(unaryMemberExpression.Member.DeclaringType)) {
                            valueDirectoryAttribute = GetDirectoryAttribute(unaryMemberExpression);
                            matchValue = null;
                        } else {
                            valueDirectoryAttribute = default;
                            matchValue = GetConstantValue(unaryMemberExpression);
                        }
                    } else if (leftUnaryExpression.Operand is ConstantExpression unaryConstantExpression) {
                        // A DirectoryObjectClass constant is replaced by its tag text, so a
                        // comparison with DirectoryObjectClass.Group matches the text group rather
                        // than the number 32.
                        if (unaryConstantExpression.Type == typeof(DirectoryObjectClass)) {
                            var directoryObjectClass = (DirectoryObjectClass)unaryConstantExpression.Value;
                            string directoryObjectClassName = typeof(DirectoryObjectClass).GetEnumName(directoryObjectClass);
                            valueDirectoryAttribute = default;
                            matchValue = ((DirectoryAttributeTag)Attribute.GetCustomAttribute(typeof(DirectoryObjectClass).GetField(directoryObjectClassName), typeof(DirectoryAttributeTag))).Tag;
                        } else {
                            valueDirectoryAttribute = default;
                            matchValue = unaryConstantExpression?.Value?.ToString();
                        }
                    } else {
                        valueDirectoryAttribute = default;
                        matchValue = null;
                    }
                } else if (binaryExpression.Left is MethodCallExpression leftMethodCallExpression) {
                    // The call is compiled into a parameterless lambda and run once, and its
                    // result's string form becomes the value. The call therefore must not use the
                    // predicate's own parameter, since that parameter is not in scope in this
                    // lambda and Compile fails.
                    var leftLambdaExpression = Expression.Lambda(leftMethodCallExpression);
                    var leftDelegate = leftLambdaExpression.Compile();
                    valueDirectoryAttribute = default;
                    matchValue = leftDelegate.DynamicInvoke()?.ToString();
                } else {
                    valueDirectoryAttribute = default;
                    matchValue = null;
                }

                // Right side: the member and constant branches set only what the left side left
                // null. The conversion branch assigns directly.
                if (binaryExpression.Right is MemberExpression rightMemberExpression) {
                    if (typeof(DirectoryObject).IsAssignableFrom(rightMemberExpression.Member.DeclaringType)) {
                        if (valueDirectoryAttribute == null) {
                            valueDirectoryAttribute = GetDirectoryAttribute(rightMemberExpression);
                        }
                    } else if (matchValue == null) {
                        matchValue = GetConstantValue(rightMemberExpression);
                    }
                } else if (binaryExpression.Right is ConstantExpression rightConstantExpression) {
                    if (matchValue == null) {
                        matchValue = rightConstantExpression?.Value?.ToString();
                    }
                } else if (binaryExpression.Right is UnaryExpression rightUnaryExpression) {
                    if (rightUnaryExpression.Operand is MemberExpression unaryMemberExpression) {
                        if (typeof(DirectoryObject).IsAssignableFrom(unaryMemberExpression.Member.DeclaringType)) {
                            valueDirectoryAttribute = GetDirectoryAttribute(unaryMemberExpression);
                        } else {
                            matchValue = GetConstantValue(unaryMemberExpression);
                        }
                    } else if (rightUnaryExpression.Operand is ConstantExpression unaryConstantExpression) {
                        if (unaryConstantExpression.Type == typeof(DirectoryObjectClass)) {
                            var directoryObjectClass = (DirectoryObjectClass)unaryConstantExpression.Value;
                            string directoryObjectClassName = typeof(DirectoryObjectClass).GetEnumName(directoryObjectClass);
                            matchValue = ((DirectoryAttributeTag)Attribute.GetCustomAttribute(typeof(DirectoryObjectClass).GetField(directoryObjectClassName), typeof(DirectoryAttributeTag))).Tag;
                        } else {
                            matchValue = unaryConstantExpression?.Value?.ToString();
                        }
                    }
                } else if (binaryExpression.Right is MethodCallExpression rightMethodCallExpression) {
                    var rightLambdaExpression = Expression.Lambda(rightMethodCallExpression);
                    var rightDelegate = rightLambdaExpression.Compile();
                    matchValue = rightDelegate.DynamicInvoke()?.ToString();
                }

                // Example: r.EmailAddress == "a@b" gives attribute Mail and value a@b. The Equal
                // branch below then builds an OR of mail equal to a@b and proxyAddresses equal to
                // SMTP:a@b.
                if (valueDirectoryAttribute != null && matchValue != null) {
                    if (valueDirectoryAttribute == KnownDirectoryAttribute.Mail) {
                        if (binaryExpression.NodeType == ExpressionType.Equal) {
                            return DirectoryFilter.Or(DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"SMTP:{matchValue}", true));
                        }

                        // The negation must rule out both places the address can be held, so it is
                        // an AND of two NOTs rather than an OR.
                        if (binaryExpression.NodeType == ExpressionType.NotEqual) {
                            return DirectoryFilter.And(DirectoryFilter.Not(DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true)), DirectoryFilter.Not(DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"SMTP:{matchValue}", true)));
                        }
                    } else if (valueDirectoryAttribute == KnownDirectoryAttribute.TelephoneNumber || valueDirectoryAttribute == KnownDirectoryAttribute.FacsimileTelephoneNumber) {
                        // The EUM: pattern adds ;* after the escaped number, so 555 matches a
                        // proxy value that starts EUM:555; and goes on.
                        string escapedMatchValue = DirectoryFilter.LdapEscape(matchValue);
                        if (binaryExpression.NodeType == ExpressionType.Equal) {
                            return DirectoryFilter.Or(DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true), DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"EUM:{escapedMatchValue};*", false));
                        }

                        if (binaryExpression.NodeType == ExpressionType.NotEqual) {
                            return DirectoryFilter.And(DirectoryFilter.Not(DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true)), DirectoryFilter.Not(DirectoryFilter.Equal(KnownDirectoryAttribute.ProxyAddresses, $"EUM:{escapedMatchValue};*", false)));
                        }
                    } else {
                        if (binaryExpression.NodeType == ExpressionType.Equal) {
                            return DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true);
                        }

                        if (binaryExpression.NodeType == ExpressionType.NotEqual) {
                            return DirectoryFilter.Not(DirectoryFilter.Equal(valueDirectoryAttribute.Value, matchValue, true));
                        }

                        if (binaryExpression.NodeType == ExpressionType.GreaterThanOrEqual) {
                            return DirectoryFilter.GreaterThanOrEqual(valueDirectoryAttribute.Value, matchValue);
                        }

                        if (binaryExpression.NodeType == ExpressionType.LessThanOrEqual) {
                            return DirectoryFilter.LessThanOrEqual(valueDirectoryAttribute.Value, matchValue);
                        }
                    }
                }
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Evaluates a captured variable or field by compiling a lambda that boxes it to object;
        /// a DirectoryObjectClass gives its tag text, as constants do, and other values their
        /// string form.
        /// </summary>
        private static string GetConstantValue(MemberExpression memberExpression) {
            // Expression.Convert boxes value types so that one Func<object> signature fits any
            // member type. The lambda is compiled again on every call.
            var lambdaExpression = Expression.Lambda<Func<object>>(Expression.Convert(memberExpression, typeof(object)));
            var getValue = lambdaExpression.Compile();
            var value = getValue();
            if (value is DirectoryObjectClass directoryObjectClass) {
                return directoryObjectClass.GetDirectoryAttributeTag();
            }
            return value?.ToString();
        }

        #endregion

        #region IQueryProvider

        #region Creation

        /// <summary>
        /// Reads the KnownDirectoryAttribute from the member's DirectoryAttributeTag, and a member
        /// declared outside DirectoryObject gives null. A member with no tag, such as
        /// IsPublicFolder, makes the cast yield null, and the property access then throws
        /// NullReferenceException.
        /// </summary>
        private KnownDirectoryAttribute? GetDirectoryAttribute(Expression expression) {
            if (expression is MemberExpression memberExpression) {
                if (typeof(DirectoryObject).IsAssignableFrom(memberExpression.Member.DeclaringType)) {
                    return ((DirectoryAttributeTag)Attribute.GetCustomAttribute(memberExpression.Member, typeof(DirectoryAttributeTag))).KnownDirectoryAttribute;
                }
            }
            return null;
        }

        /// <summary>
        /// The non-generic entry point builds a queryable of DirectoryObject.
        /// </summary>
        IQueryable IQueryProvider.CreateQuery(Expression expression) {
            return CreateQuery<DirectoryObject>(expression);
        }

        /// <summary>
        /// The translated predicate is ANDed after any filter the current queryable already has, so
        /// chained Where calls narrow the result. The new queryable gets only the combined filter
        /// and the naming context.
        /// </summary>
        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) {
            DirectoryFilter directoryFilter = CreateDirectoryFilter(expression);
            if (directoryFilter != null) {
                if (Queryable.DirectoryFilter != null) {
                    directoryFilter = DirectoryFilter.And(Queryable.DirectoryFilter, directoryFilter);
                }

                return new DirectoryObjectQueryable<TElement>(directoryFilter, Queryable.NamingContext);
            }

            throw new NotSupportedException();
        }

        #endregion

        object IQueryProvider.Execute(Expression expression) {
            return Execute<DirectoryObject>(expression);
        }

        public TResult Execute<TResult>(Expression expression) {
            DirectoryFilter directoryFilter = CreateDirectoryFilter(expression);
            // Runs result operators such as Any, Count or First. The translated filter is ANDed
            // after Queryable.CreateDirectoryFilter. That filter already contains this queryable's
            // own filter and, unless IncludeHidden is set, the not-hidden condition.
            DirectoryFilter hiddenDirectoryFilter = Queryable.CreateDirectoryFilter();
            // With IncludeHidden set and no stored filter, the hidden filter is null and the
            // translated predicate is used alone.
            if (hiddenDirectoryFilter != null) {
                directoryFilter = DirectoryFilter.And(hiddenDirectoryFilter, directoryFilter);
            }
            var activeDirectory = new ActiveDirectory(Queryable.NamingContext);
            // A bool result is treated as an existence check, e.g. from Any, and an int result as
            // a count of the matches, e.g. from Count, which like enumeration stops at 100. Every
            // other result type runs a single-object lookup.
            if (typeof(TResult) == typeof(bool)) {
                return (TResult)(object)activeDirectory.Exists(directoryFilter);
            } else if (typeof(TResult) == typeof(int)) {
                return (TResult)(object)activeDirectory.FindObjects<object>(directoryFilter).Count;
            } else {
                return activeDirectory.FindObject<TResult>(directoryFilter);
            }
        }

        #endregion IQueryProvider
    }
}
