/*
 * Drives the data scene through the Run helper and checks its startup and controls. The version
 * globals are expected to read 2.1.5 even with Application.version set to 0.0.0, while a log
 * button, a draggable element, an animator state and the back button each get their effect
 * checked.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void InitReadsTheVersionAndSetsTheClient()
	{
		Application.version = "0.0.0";
		Run.Scene("data");
		Assert.Equal(new[] { 2, 1, 5 }, new[] { Global.MajorVer, Global.MinorVer, Global.RevisionVer });
		Assert.Equal(0, Global.DebugMode);
		Assert.Equal(2, Global.ClinetType);
		Assert.Equal("android", Global.Platform);
	}

	[Fact]
	public void LogButtonLogs()
	{
		Assert.Contains("log: Log Click!", Run.Scene("data", "add LogClick", "click LogButton"));
	}

	[Fact]
	public void DragKeepsTheGrabOffsetUntilRelease()
	{
		Run.Scene("data", "add MouseClickMove");
		Run.Find("MouseClickMove").GetComponent<RectTransform>().anchoredPosition = new Vector2(10, 20);
		Run.More("mouse 100 100 down MouseClickMove", "mouse 150 130");
		// The element starts at (10,20) and is grabbed at (100,100), giving an offset of
		// (-90,-80). Moving to (150,130) puts it at (60,50). Mouse moves after release leave it
		// there.
		Assert.Equal(new Vector2(60, 50), Run.Find("MouseClickMove").GetComponent<RectTransform>().anchoredPosition);
		Run.More("mouse 150 130 up", "mouse 400 400");
		Assert.Equal(new Vector2(60, 50), Run.Find("MouseClickMove").GetComponent<RectTransform>().anchoredPosition);
	}

	[Fact]
	public void EnteringTheStateHidesTheAnimatedObject()
	{
		Assert.Contains("OnStateEnter Name:SpriteHide Hide", Run.Scene("data", "add SpriteHide"));
		Assert.False(Run.Find("SpriteHide").activeSelf);
	}

	[Fact]
	public void DataBackGoesToMain()
	{
		Assert.Contains("scene: main", Run.Scene("data", "click bBack"));
	}
}
