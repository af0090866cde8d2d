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
}
