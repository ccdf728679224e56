using solritor;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>solritor.Pad reads touches through the engine's input, one frame at a time.</summary>
public class PadTests : EngineTest
{
	[Fact]
	public void PressMoveAndReleaseAreSeenOnTheirFrames()
	{
		Input.SetMouse(new Vector3(100, 200, 0), true);
		Engine.Step(1 / 30f);
		Assert.True(Pad.IsTouchOn());
		Assert.True(Pad.IsTouched());
		Assert.Equal(new Vector2(100, 200), Pad.GetTouchOnPoint());

		Input.SetMouse(new Vector3(150, 260, 0), true);
		Engine.Step(1 / 30f);
		Assert.False(Pad.IsTouchOn());
		Assert.True(Pad.IsTouched());
		Assert.Equal(new Vector2(150, 260), Pad.GetTouchPoint());
		Assert.Equal(new Vector2(100, 200), Pad.GetTouchOnPoint());

		Input.SetMouse(new Vector3(160, 270, 0), false);
		Engine.Step(1 / 30f);
		Assert.True(Pad.IsTouchOff());
		Assert.False(Pad.IsTouched());
		Assert.Equal(new Vector2(160, 270), Pad.GetTouchOffPoint());

		Engine.Step(1 / 30f);
		Assert.False(Pad.IsTouchOff());
	}
}
