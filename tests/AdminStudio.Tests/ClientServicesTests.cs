/*
 * Checks EventNexus's long-job notification: a handler subscribed for an event type nothing else
 * uses receives the items, adds a ClientRequest and marks the event handled, and the returned
 * objects are turned back into a ClientRequest carrying the same receipt. Once the handler is
 * removed, the same notification must throw InvalidOperationException, as no subscriber handles
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using PluginInfo;
using Xunit;

namespace AdminStudio.Tests
{
	public class ClientServicesTests
	{
		/// <summary>A long job's event that no part of the program subscribes to.</summary>
		public class DemoJobEventArgs : BaseEventArgs
		{
			public DemoJobEventArgs(IFNConnectionInfo connection, List<IImportItem> items) : base(connection)
			{
				Items = items;
			}

			public List<IImportItem> Items { get; }
		}

		static readonly FNConnectionInfo Connection = new FNConnectionInfo("Data Source=127.0.0.1,1;Initial Catalog=Demo;User ID=sa;Password=x");

		[Fact]
		public void LongJobEventReachesItsSubscriberAndReturnsTheRequest()
		{
			var items = new List<IImportItem> { new ImportItem { Path = "/tmp/a.msi" } };
			var receipt = new Receipt();
			EventNexus.EventDelegate<DemoJobEventArgs> handler = (sender, args) =>
			{
				Assert.Same(items, args.Items);
				args.ClientRequest.Add(new ClientRequest(receipt));
				args.Handled = true;
			};
			EventNexus.Subscribe(handler);
			try
			{
				var returned = EventNexus.UniversalEventNotificationConvertReturn<DemoJobEventArgs, List<IImportItem>>(Connection, items).ToList();
				var request = DynamicConverter.Reconstitute<ClientRequest>(returned.Single());
				Assert.Equal(receipt.ReceiptID, request.Receipt.ReceiptID);
			}
			finally
			{
				// Unsubscribing in finally keeps a failed assert from leaving this handler
				// subscribed to EventNexus for later tests.
				EventNexus.Unsubscribe(handler);
			}

			Assert.Throws<InvalidOperationException>(() => EventNexus.UniversalEventNotification<DemoJobEventArgs, List<IImportItem>>(Connection, items));
		}
	}
}
