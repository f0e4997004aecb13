using System;
using System.Linq;
using System.Reflection;
using IBM.RPA.MetaBot.JSON;

// Does the host's part: calls the public static JSONHelper function named by the first argument,
// with the remaining arguments as its string parameters, and prints the string that comes back.
try
{
    var method = typeof(JSONHelper).GetMethod(args[0], BindingFlags.Public | BindingFlags.Static)
                 ?? throw new MissingMethodException("JSONHelper", args[0]);
    var result = method.Invoke(null, args.Skip(1).ToArray<object>());
    Console.WriteLine(result ?? "null");
    return 0;
}
catch (Exception e)
{
    // A failed call arrives wrapped in a TargetInvocationException; its own message is the one shown.
    Console.Error.WriteLine((e as TargetInvocationException)?.InnerException.Message ?? e.Message);
    return 1;
}
