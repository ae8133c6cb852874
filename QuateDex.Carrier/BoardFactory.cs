/*
 * Builds a peripheral central that recognizes boards by device name. Also gives the package a
 * logger lookup that falls back to a do-nothing logger when no provider is set.
 */
using QuateDex.BLE;
using QuateDex.Base.Peripheral;
using QuateDex.Carrier.Board;
using QuateDex.Carrier.Peripheral;
using System;

namespace QuateDex.Carrier
{
	public sealed class BoardFactory
	{
		private readonly IAdapter adapter;

		public BoardFactory(IAdapter adapter)
		{
			if (adapter == null) throw new ArgumentNullException(nameof(adapter));
			this.adapter = adapter;
		}

		private sealed class PeripheralFactory : IPeripheralFactory
		{
			public CollectingProperties RequiredProperties => CollectingProperties.Empty;

			public IPeripheralDevice GetPeripheral(IDevice device)
			{
				// A device becomes a board peripheral when its name contains this marker; any
				// other device yields null and is not added.
				if (device.Name.Contains("RalberelGlove"))
					return new BoardPeripheral(device);

				return null;
			}
		}

		public IPeripheralCentral GetBoardCentral()
		{
			var factory = new PeripheralFactory();
			return new PeripheralCentral(adapter, new PeripheralFactory[] { factory });
		}
	}

	internal static class LogManager
	{
		public static Base.Core.ILogger GetCurrentClassLogger([System.Runtime.CompilerServices.CallerFilePath]string sourceFile = "")
		{
			var className = System.IO.Path.GetFileNameWithoutExtension(sourceFile);
			// Static loggers are fetched once, so a provider set after a class's logger is created
			// is not seen by that class.
			return Package.LoggerProvider?.GetLogger(className) ?? new Base.Core.DummyLogger();
		}
	}

	public static class Package
    {
		public static QuateDex.Base.Core.ILoggerProvider LoggerProvider { get; set; }

	}
}
