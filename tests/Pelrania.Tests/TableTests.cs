using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>The .bin tables (database/*.bin) read through their managers from Resources.</summary>
public class TableTests : EngineTest
{
	/// <summary>Writes a table as the readers expect it: a 16-byte header (fourcc, total size, version 0, reserved) and the body.</summary>
	static byte[] Table(string fourcc, Action<BinWriter> body, int sizeDelta = 0)
	{
		var w = new BinWriter();
		w.Ascii(fourcc); w.U32(0); w.U32(0); w.U32(16);
		body(w);
		byte[] bytes = w.ToArray();
		BitConverter.GetBytes(bytes.Length + sizeDelta).CopyTo(bytes, 4);
		return bytes;
	}

	[Fact]
	public void BuildingTableGivesEachMapsBuildings()
	{
		WriteResource("database/Building.bin", Table("BLDD", w =>
		{
			w.U32(0); w.U32(1);
			w.Str("Nappar"); w.Align(); w.S32(2);
			w.U32(0); w.U32(1); w.U32(1); w.S32(120); w.S32(-40); w.Str("house"); w.Str("idle"); w.Align();
			w.U32(0); w.U32(1); w.U32(0); w.S32(7); w.S32(8); w.Str("well"); w.Align();
		}));
		BuildingMng.Create();
		BuildingMng.LoadData();
		BuildingData[] b = BuildingMng.GetBuildingSetData("Nappar").Buildings;
		Assert.Equal(2, b.Length);
		Assert.Equal(("house", "idle", new Vector2(120, -40)), (b[0].SpriteName, b[0].AnimName, b[0].Pos));
		Assert.Equal(("well", null, new Vector2(7, 8)), (b[1].SpriteName, b[1].AnimName, b[1].Pos));
		Assert.Null(BuildingMng.GetBuildingSetData("Canah"));
		BuildingMng.Destroy();
	}

	[Fact]
	public void TableWhoseSizeDisagreesIsNotRead()
	{
		WriteResource("database/Spot.bin", Table("SPTD", w =>
		{
			w.U32(0); w.U32(1); w.Str("Nappar"); w.Align(); w.S32(0);
		}, sizeDelta: 4));
		SpotMng.Create();
		SpotMng.LoadData();
		Assert.Null(SpotMng.GetSpotSetData("Nappar"));
		SpotMng.Destroy();
	}

	[Fact]
	public void SpotTableNamesOnlySpotsWithAContext()
	{
		WriteResource("database/Spot.bin", Table("SPTD", w =>
		{
			w.U32(0); w.U32(1); w.Str("Canah"); w.Align(); w.S32(2);
			w.U32(0); w.U32(5); w.S32((int)SpotType.Dungeon); w.S32(10); w.S32(20); w.S32(110); w.S32(80); w.Str("dungeon_Pyramid"); w.Align();
			w.U32(0); w.U32(0); w.S32((int)SpotType.Bank); w.S32(-50); w.S32(-60); w.S32(0); w.S32(0); w.Align();
		}));
		SpotMng.Create();
		SpotMng.LoadData();
		SpotData[] s = SpotMng.GetSpotSetData("Canah").Spots;
		Assert.Equal((SpotType.Dungeon, "dungeon_Pyramid", Rect.MinMaxRect(10, 20, 110, 80)), (s[0].SpotType, s[0].SpotName, s[0].Rect));
		Assert.Equal((SpotType.Bank, (string)null), (s[1].SpotType, s[1].SpotName));
		SpotMng.Destroy();
	}

	[Fact]
	public void PlayerPowerBlendsLevelsTheTableLacks()
	{
		WriteResource("database/PlayerPower.bin", Table("PWRD", w =>
		{
			w.U32(0); w.U32(1); w.Str("Mage"); w.Align(); w.S32(2);
			w.S32(1); w.S32(100); w.S32(10); w.S32(20); w.S32(30); w.S32(40);
			w.S32(11); w.S32(200); w.S32(30); w.S32(40); w.S32(50); w.S32(60);
		}));
		PlayerPowerMng.Create();
		PlayerPowerMng.LoadData();
		Assert.Equal(200, PlayerPowerMng.GetPowerData(PlayerJob.Mage, 11).BasePower.Hp);
		BattlePower mid = PlayerPowerMng.GetPowerData(PlayerJob.Mage, 6).BasePower;
		Assert.Equal((150, 20, 30, 40, 50), (mid.Hp, mid.Attack, mid.Defense, mid.Magic, mid.Agility));
		Assert.Equal(200, PlayerPowerMng.GetPowerData(PlayerJob.Mage, 99).BasePower.Hp);
		Assert.Null(PlayerPowerMng.GetPowerData(PlayerJob.Thief, 1));
		PlayerPowerMng.Destroy();
	}
}

/// <summary>Little-endian writer for the binary test files (strings: u16 length, then ASCII).</summary>
public class BinWriter
{
	readonly MemoryStream ms = new MemoryStream();
	public void U32(uint v) { ms.Write(BitConverter.GetBytes(v)); }
	public void S32(int v) { ms.Write(BitConverter.GetBytes(v)); }
	public void U16(ushort v) { ms.Write(BitConverter.GetBytes(v)); }
	public void F32(float v) { ms.Write(BitConverter.GetBytes(v)); }
	public void S8(sbyte v) { ms.WriteByte((byte)v); }
	public void Ascii(string s) { ms.Write(System.Text.Encoding.ASCII.GetBytes(s)); }
	public void Str(string s) { U16((ushort)s.Length); Ascii(s); }
	public void Align() { while (ms.Length % 4 != 0) ms.WriteByte(0); }
	public long Length => ms.Length;
	/// <summary>Writes a placeholder word and returns its position, for Patch.</summary>
	public long Hole() { long at = ms.Length; U32(0); return at; }
	public void Patch(long at, long value) { long end = ms.Length; ms.Position = at; U32((uint)value); ms.Position = end; }
	public byte[] ToArray() => ms.ToArray();
}
