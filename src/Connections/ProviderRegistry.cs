/*
 * Loads security providers named by type in a property table and answers which provider handles a
 * mechanism. Searches follow registration order under a lock on the registry.
 */
using System;
using System.Collections;
using App.Resources;

namespace Connections
{
	internal class ProviderRegistry
	{
		private ArrayList providers;

		/// <summary>
		/// Reads auth.provider.1, auth.provider.2 and so on, stopping at the first missing key,
		/// non-string value or type name that does not resolve, so a gap in the numbering hides
		/// later entries. Each type must implement ISecurityProvider and is created with
		/// Activator.CreateInstance; if none load, AUTH_NO_PROVIDER is thrown.
		/// </summary>
		internal ProviderRegistry(Hashtable properties)
		{
			providers = new ArrayList();
			int index = 1;
			while (true)
			{
				string value = null;
				try
				{
					value = (string)properties["auth.provider." + index.ToString()];
				}
				catch (Exception)
				{
				}
				if (value == null)
				{
					break;
				}
				Type type = null;
				ISecurityProvider provider;
				try
				{
					type = Type.GetType(value);
					if (type == null)
					{
						break;
					}
				}
				catch (Exception inner)
				{
					throw new AuthException(ErrorCode.AUTH_LOADING_PROVIDER, inner);
				}
				if (!typeof(ISecurityProvider).IsAssignableFrom(type))
				{
					throw new AuthException(ErrorCode.AUTH_WRONG_PROVIDER_TYPE, value);
				}
				provider = null;
				try
				{
					provider = (ISecurityProvider)Activator.CreateInstance(type);
				}
				catch (Exception inner2)
				{
					throw new AuthException(ErrorCode.AUTH_PROVIDER_INSTANCE, inner2);
				}
				providers.Add(provider);
				index++;
			}
			if (providers.Count == 0)
			{
				throw new AuthException(ErrorCode.AUTH_NO_PROVIDER);
			}
		}

		/// <summary>
		/// Returns the first registered provider that supports the mechanism, or throws
		/// AUTH_BAD_MECH.
		/// </summary>
		internal virtual AuthMechanism FindProvider(string mechanism)
		{
			lock (this)
			{
				IEnumerator enumerator = providers.GetEnumerator();
				while (enumerator.MoveNext())
				{
					ISecurityProvider provider = (ISecurityProvider)enumerator.Current;
					if (provider.isMechSupported(mechanism))
					{
						return new AuthMechanism(provider, mechanism);
					}
				}
				throw new AuthException(ErrorCode.AUTH_BAD_MECH);
			}
		}

		/// <summary>
		/// Providers are tried in order and, within each provider, mechanisms in the caller's
		/// order, so provider order wins: if the first provider supports only B and the second
		/// supports A, asking for [A, B] returns the first with B. Null input or no match returns
		/// null.
		/// </summary>
		internal virtual AuthMechanism FindProviderForAny(string[] mechanisms)
		{
			lock (this)
			{
				if (mechanisms != null)
				{
					IEnumerator enumerator = providers.GetEnumerator();
					while (enumerator.MoveNext())
					{
						ISecurityProvider provider = (ISecurityProvider)enumerator.Current;
						string[] array = mechanisms;
						foreach (string text in array)
						{
							if (provider.isMechSupported(text))
							{
								return new AuthMechanism(provider, text);
							}
						}
					}
				}
				return null;
			}
		}
	}
}
