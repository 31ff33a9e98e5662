/*
 * Reads live match data out of a Soulstorm process by following fixed pointer chains from base
 * addresses held in the shared process cache. TryParsePlayersInfo reads the map name and game
 * time, plus the lobby's game mode and team count when a host room is given, then walks the player
 * array and decodes each 156-byte record with TryParsePlayerInfo. Any exception is logged and
 * whatever was built so far is returned.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Communication.DowPackets;
using Communication.Enums;
using GarnoTec.ClientCore.WinApi;
using Serilog;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public static class SoulstormInfoParser
{
	private static readonly SoulstormProcessCacheStorageService s_soulstormProcessCacheStorageService = SoulstormProcessCacheStorageService.Instance;

	public static unsafe (InGameInfo? inGameInfo, LobbyInfo? lobbyInfo) TryParsePlayersInfo(Process process, Guid? hostRoomUid)
	{
		InGameInfo? inGameInfo = null;
		LobbyInfo? lobbyInfo = null;

		s_soulstormProcessCacheStorageService.EnsureProcessCache(process);
		var pHandle = s_soulstormProcessCacheStorageService.OpenProcessHandle;

		try
		{
			var playersInfoList = new List<InGamePlayerInfo>();
			// One stack buffer is reused for every read; each read overwrites only its leading
			// bytes.
			Span<byte> buffer = stackalloc byte[900];
			
			// Reading Process Data
			int address = s_soulstormProcessCacheStorageService.SoulstormExeBaseAddr.ToInt32() + 7327432;
			Externs.ReadProcessMemory(pHandle, address, buffer, 4, out var _);
			int dwAddress = BitConverter.ToInt32(buffer);
			Externs.ReadProcessMemory(pHandle, dwAddress, buffer, 900, out _);
			// The map name is read from offset 348 of the 900-byte block as UTF-16 up to the first
			// zero character; the buffer lives on the stack, so the pointer stays valid.
			string mapName = Marshal.PtrToStringUni((IntPtr)Unsafe.AsPointer(ref buffer.Slice(348).GetPinnableReference())); // read the map

			// Host room lobby info
			if (hostRoomUid != null)
			{
				Externs.ReadProcessMemory(pHandle, dwAddress + 6804, buffer, 1, out _);
				var gameMode = (GameMode)buffer[0];
				Externs.ReadProcessMemory(pHandle, dwAddress + 6808, buffer, 1, out _);
				byte teamcount = buffer[0];
				lobbyInfo = new LobbyInfo
				{
					GameMode = gameMode,
					TeamsCount = teamcount,
					HostRoomUid = hostRoomUid.Value
				};
			}

			// The lobby reads above overwrite only buffer[0], so offset 224 still holds the
			// 900-byte block; reading more bytes into buffer in that branch would corrupt this
			// pointer.
			address = BitConverter.ToInt32(buffer.Slice(224))
			     + 60;
			Externs.ReadProcessMemory(pHandle, address, buffer, 4, out _);
			int intervalTime = BitConverter.ToInt32(buffer);
			// Reading the players array
			address = s_soulstormProcessCacheStorageService.WxpmodDllBaseAddr.ToInt32() + 4399628;
			Externs.ReadProcessMemory(pHandle, address, buffer, 4, out _);
			address = BitConverter.ToInt32(buffer);
			Externs.ReadProcessMemory(pHandle, address, buffer, 4, out _);
			address = BitConverter.ToInt32(buffer) + 44;
			Externs.ReadProcessMemory(pHandle, address, buffer, 4, out _);
			address = BitConverter.ToInt32(buffer);
			// At most 8 records of 156 bytes lie back to back; the first record that fails
			// validation ends the list.
			for (int i = 0; i < 8; i++)
			{
				byte[] data = new byte[156];
				Externs.ReadProcessMemory(pHandle, address, data, 156, out _);
				var player = TryParsePlayerInfo(data, pHandle);
				if (player == null)
					break;
				playersInfoList.Add(player);
				address += 156;
			}

			// With no valid player, inGameInfo stays null even when lobbyInfo was filled.
			if (playersInfoList.Count > 0)
				inGameInfo = new InGameInfo
				{
					players = playersInfoList.ToArray(),
					gameTime = intervalTime,
					MapName = mapName
				};
		}
		catch (Exception e)
		{
			Log.Error(e, "Error while Parsing players info from process");
		}

		return (inGameInfo, lobbyInfo);
	}

	private static InGamePlayerInfo? TryParsePlayerInfo(byte[] data, IntPtr proc)
	{
		// A record whose length or first two bytes don't match is taken as the end of the player
		// list.
		if (data.Length != 156 || data[0] < 232 || data[1] != 3)
			return null;
		
		const int NamePointerOffset = 4;
		const int NamePointerMaxLength = 42;
		
		return new InGamePlayerInfo
		{
			playerName = ReadString(data, NamePointerOffset, proc, NamePointerMaxLength),
			unitsKilled = BitConverter.ToInt32(data, 40),
			buildingsRazed = BitConverter.ToInt32(data, 48),
			unitsLost = BitConverter.ToInt32(data, 52),
			buildingsLost = BitConverter.ToInt32(data, 56),
			armySize = BitConverter.ToInt32(data, 60),
			reqGathered = BitConverter.ToSingle(data, 68),
			pwrGathered = BitConverter.ToSingle(data, 72),
			reqSpent = BitConverter.ToSingle(data, 88),
			pwrSpent = BitConverter.ToSingle(data, 92),
			researchCount = BitConverter.ToInt32(data, 128),
			unitUpgrades = BitConverter.ToInt32(data, 132),
			reinforcedUnits = BitConverter.ToInt32(data, 136),
			relsCaptured = -1,
			race = data[20],
			team = data[32],
			bot = data[16] == 1,
			dead = BitConverter.ToUInt32(data, 64) == uint.MaxValue
		};
	}

	/// <summary>
	/// The string is given by start and end pointers stored back to back at start; its byte length
	/// is their difference, rejected if negative or above maxLenBytes. For example, start 0x1000
	/// and end 0x100A give 10 bytes, or 5 UTF-16 characters; equal pointers give an empty string.
	/// </summary>
	private static string? ReadString(byte[] data, int start, IntPtr pHandle, int maxLenBytes)
	{
		int startAddress = BitConverter.ToInt32(data, start);
		int len = BitConverter.ToInt32(data, start + 4) - startAddress;
		if (len < 0 || len > maxLenBytes)
			return null;

		byte[] nicBuf = new byte[len];
		Externs.ReadProcessMemory(pHandle, startAddress, nicBuf, len, out _);

		return System.Text.Encoding.Unicode.GetString(nicBuf);
	}
}
