/*
 * Builds a script statement string from a call text that contains both parentheses, a
 * one-character operator and an optional value. An '=' with a string value gives an assignment
 * such as "Read()=5", and a '?' with no string value gives a query such as "Read()?". Any other
 * combination returns an empty string.
 */
using System.Linq;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Services;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;

namespace Diagnostic.Common.Scripts
{
    public class ScriptFactory : IFactory<string>
    {
        public string GetInstance(params object[] parameters)
        {
            if (parameters.Length > 1)
            {
                if (parameters[0] is string method)
                {
                    if (parameters[1] is char op)
                    {
                        if (method.Contains("(") && method.Contains(")"))
                        {
                            if (parameters.Length > 2)
                            {
                                if (parameters[2] is string value)
                                {
                                    if (op == '=')
                                    {
                                        return $"{method}={value}";
                                    }

                                    return string.Empty;
                                }
                            }

                            // Reached when there is no third argument or it is not a string, so an
                            // '=' with no value falls through to the empty result.
                            if (op == '?')
                            {
                                return $"{method}{op}";
                            }

                            return string.Empty;
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}
