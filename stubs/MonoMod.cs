// Stand-in for MonoMod's detours of methods with no arguments, handed on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
	public class Hook
	{
		/// <summary>
		/// MonoMod's Hook is IDisposable and can be undone, but this one has no way back; only
		/// HookEndpointManager.Remove takes its delegate out.
		/// </summary>
		public Hook(MethodBase from, MethodInfo to)
		{
			HookGen.HookEndpointManager.Add(from, to.CreateDelegate(Expression.GetDelegateType(to.GetParameters().Select(parameter => parameter.ParameterType).Append(to.ReturnType).ToArray())));
		}
	}
}

namespace MonoMod.RuntimeDetour.HookGen
{
	public static class HookEndpointManager
	{
		static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
		[ThreadStatic] static bool runningOriginal;

		public static void Add(MethodBase method, Delegate hook)
		{
			if (!hooks.ContainsKey(method))
			{
				hooks[method] = new List<Delegate>();
				new Harmony("MonoMod").Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
			}
			hooks[method].Add(hook);
		}

		public static void Remove(MethodBase method, Delegate hook) => hooks[method].Remove(hook);

		static bool Prefix(MethodBase __originalMethod, object __instance)
		{
			bool hooked = !runningOriginal && hooks[__originalMethod].Count > 0;
			runningOriginal = false;
			if (hooked)
			{
				Run(__originalMethod, hooks[__originalMethod].Count - 1, __instance);
			}
			return !hooked;
		}

		// Runs the hook at this index; its orig runs the hook before it, and the first hook's orig runs the method itself.
		static void Run(MethodBase method, int index, object instance)
		{
			if (index < 0)
			{
				runningOriginal = true;
				method.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, null, null);
				return;
			}
			Delegate hook = hooks[method][index];
			Type origType = hook.Method.GetParameters()[0].ParameterType;
			ParameterExpression self = Expression.Parameter(origType.GetGenericArguments()[0]);
			Action<object> next = target => Run(method, index - 1, target);
			hook.Method.Invoke(hook.Target, BindingFlags.DoNotWrapExceptions, null, new object[] { Expression.Lambda(origType, Expression.Invoke(Expression.Constant(next), self), self).Compile(), instance }, null);
		}
	}
}
