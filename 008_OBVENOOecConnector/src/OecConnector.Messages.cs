/*
 * Defines two private message entities that carry OEC client callback data into the connector's
 * queue, so that symbol lookup results and order-book snapshots are handled in OnProcess like the
 * built-in entity types. Each carries a custom EntityType code for dispatch, and both constructors
 * reject null arguments.
 */
using System;
using System.Collections.Generic;
using OBVENO.DataFeedsCore;
using OEC.API;

namespace OBVENO.OecConnector
{
	public partial class OecConnector
	{
		private sealed class SecuritiesMessage : IEntity
		{
			/// <summary>
			/// OnProcess(IEntity) matches this cast code in a case label. It must differ from
			/// DomMessage.Type and from every other EntityType that the connector dispatches.
			/// </summary>
			public const EntityType Type = (EntityType)100;

			public EntityType EntityType => Type;

			public SymbolLookupCriteria SymbolLookup { get; private set; }

			public ContractList Contracts { get; private set; }

			public SecuritiesMessage(SymbolLookupCriteria symbolLookup, ContractList contracts)
			{
				if (symbolLookup == null)
					throw new ArgumentNullException("symbolLookup");

				if (contracts == null)
					throw new ArgumentNullException("contracts");

				SymbolLookup = symbolLookup;
				Contracts = contracts;
			}
		}

		private sealed class DomMessage : IEntity
		{
			public const EntityType Type = (EntityType)101;

			public EntityType EntityType => Type;

			public string Symbol { get; private set; }
			/// <summary>
			/// This is the snapshot returned by OecDepthBuilder.Commit. OnProcess(DomMessage) sets
			/// each entry's Security before passing the entries on.
			/// </summary>
			public ICollection<MarketDepth> Depths { get; private set; }

			public DomMessage(string symbol, ICollection<MarketDepth> depths)
			{
				if (symbol == null)
					throw new ArgumentNullException("symbol");

				if (depths == null)
					throw new ArgumentNullException("depths");

				Symbol = symbol;
				Depths = depths;
			}
		}
	}
}
