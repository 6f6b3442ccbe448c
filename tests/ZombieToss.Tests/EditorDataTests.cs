using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game's editor data: what Load reads, Save writes back unchanged into the Resources of Application.dataPath.
public class EditorDataTests : GameTest
{
	[Fact]
	public void AGameModeAWaveTheCutDataAndTheTargetGroupsSaveBackAsTheyWereShipped()
	{
		// each lambda loads first and hands back Save, so SaveBack can delete the copy between
		// load and save
		SaveBack("Game_Modes", "Chapter1Level3", () => { GameModeEditorData data = new GameModeEditorData(); Assert.True(data.Load("Chapter1Level3")); return data.Save; });
		SaveBack("Waves", "c1l1_w1", () => { WaveEditorData data = new WaveEditorData(); Assert.True(data.Load("c1l1_w1")); return data.Save; });
		SaveBack("CutDatas", "CutData01", () => { CutEditorData data = new CutEditorData(); Assert.True(data.Load("CutData01")); return data.Save; });
		SaveBack("TargetGroups", "TargetGroups", () => { TargetGroupsEditorData data = new TargetGroupsEditorData(); Assert.True(data.Load()); return data.Save; });
	}

	// the shipped file loaded from a copy under another data folder, the copy removed, then saved there again
	void SaveBack(string folder, string name, Func<Action> load)
	{
		byte[] shipped = File.ReadAllBytes(Path.Combine(Player.FindDataPath(), "Resources", "Data", folder, name + ".bytes"));
		string dataPath = Path.Combine(save, "Assets"), copy = Path.Combine(dataPath, "Resources", "Data", folder, name + ".bytes");
		Directory.CreateDirectory(Path.GetDirectoryName(copy));
		File.WriteAllBytes(copy, shipped);
		// Load and Save now use the copy's folder, never the shipped data
		HeadlessPlayer.SetPaths(dataPath, save);
		Action saveData = load();
		// deleted, so the file compared below can only be the one Save wrote
		File.Delete(copy);
		saveData();
		Assert.Equal(shipped, File.ReadAllBytes(copy));
	}
}
