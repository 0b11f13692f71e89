// Stand-in for the game's network, in one process: the network's start and stop, routed calls
// that hand a copy of their package to the handler registered under their name, and the package.
using System;
using System.Collections.Generic;
using System.IO;

public class ZNet {
	public static ZNet instance;
	public bool m_isServer;

	public bool IsServer() => m_isServer;

	public void Awake() {
		instance = this;
		ZRoutedRpc.instance = new ZRoutedRpc();
	}

	public void Shutdown() {
		instance = null;
		ZRoutedRpc.instance = null;
	}
}

public class ZRoutedRpc {
	public static ZRoutedRpc instance;
	public Action<long> m_onNewPeer;
	readonly Dictionary<string, Action<long, ZPackage>> m_functions = new Dictionary<string, Action<long, ZPackage>>();

	public void Register(string name, Action<long, ZPackage> f) => m_functions[name] = f;

	public void InvokeRoutedRPC(long targetPeerID, string methodName, ZPackage package) => m_functions[methodName](0L, new ZPackage(package.GetArray()));
}

public class ZPackage {
	readonly MemoryStream m_stream = new MemoryStream();
	readonly BinaryWriter m_writer;
	readonly BinaryReader m_reader;

	public ZPackage(byte[] data = null) {
		m_stream.Write(data ?? Array.Empty<byte>());
		m_stream.Position = 0;
		m_writer = new BinaryWriter(m_stream);
		m_reader = new BinaryReader(m_stream);
	}

	public void Write(int data) => m_writer.Write(data);

	public void Write(string data) => m_writer.Write(data);

	public int ReadInt() => m_reader.ReadInt32();

	public string ReadString() => m_reader.ReadString();

	public byte[] GetArray() => m_stream.ToArray();
}
