using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The tests share the engine's static scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game through the example's own scene and commands, as a player does.
/// </summary>
public class GameTests {
	private readonly StringWriter log = new StringWriter();
	private readonly Game game;
	private readonly Board board;

	public GameTests() {
		Console.SetOut(log);
		Play.Load();
		game = GameObject.FindGameObjectWithTag("GameController").GetComponent<Game>();
		board = GameObject.FindGameObjectWithTag("GameBoard").GetComponent<Board>();
	}

	private static void Run(params string[] commands) {
		foreach (string command in commands) {
			Assert.True(Play.Run(command), command);
		}
	}

	/// <summary>
	/// Plays from-to moves such as "e2e4", each as a click on both squares.
	/// </summary>
	private static void Moves(string moves) {
		foreach (string move in moves.Split(' ')) {
			Run("click " + move[..2], "click " + move[2..]);
		}
	}

	/// <summary>
	/// The square's token on the printed board: the piece on it or '.', then the cell's look.
	/// </summary>
	private static string At(string square) {
		return Play.Show().Split('\n')[8 - (square[1] - '0')].Split(' ', StringSplitOptions.RemoveEmptyEntries)[1 + square[0] - 'a'];
	}

	[Fact]
	public void StartSetsUpTheBoardAndThePieces() {
		Color dark = new Color(board.black[0] / 255f, board.black[1] / 255f, board.black[2] / 255f, board.black[3]);
		Color bright = new Color(board.white[0] / 255f, board.white[1] / 255f, board.white[2] / 255f, board.white[3]);
		for (int i = 0; i < 8; ++i) {
			for (int j = 0; j < 8; ++j) {
				Assert.Equal((i + j) % 2 == 0 ? dark : bright, board.board[i, j].GetComponent<SpriteRenderer>().color);
			}
		}
		Assert.Equal(new[] { "b_r", "b_kn", "b_b", "b_q", "b_k", "b_b", "b_kn", "b_r" }, "abcdefgh".Select(f => At(f + "8")));
		Assert.All("abcdefgh", f => Assert.Equal("b_p", At(f + "7")));
		Assert.All("abcdefgh", f => Assert.Equal("w_p", At(f + "2")));
		Assert.Equal(new[] { "w_r", "w_kn", "w_b", "w_q", "w_k", "w_b", "w_kn", "w_r" }, "abcdefgh".Select(f => At(f + "1")));
		Assert.All("abcdefgh", f => Assert.Equal(".", At(f + "4")));
		Assert.Equal(new Color(1f, 1f, 1f, 1f), game.GetCellState(4, 0).GetComponent<SpriteRenderer>().color);
		Assert.Equal(new Color(0f, 0f, 0f, 1f), game.GetCellState(4, 7).GetComponent<SpriteRenderer>().color);
		Assert.Contains("white to move", Play.Show());
		Assert.Single(game.gameHistory);
	}
}
