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
	private static Game game => GameObject.FindGameObjectWithTag("GameController").GetComponent<Game>();
	private static Board board => GameObject.FindGameObjectWithTag("GameBoard").GetComponent<Board>();

	public GameTests() {
		Console.SetOut(log);
		Load();
	}

	/// <summary>
	/// Loads a fresh game with an empty log.
	/// </summary>
	private void Load() {
		log.GetStringBuilder().Clear();
		Play.Load();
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

	private static string[] Squares() {
		return (from rank in "12345678" from file in "abcdefgh" select $"{file}{rank}").ToArray();
	}

	/// <summary>
	/// The squares marked as move ('o') or capture ('x') targets, after clicking the given square.
	/// </summary>
	private static string Targets(string square) {
		Run("click " + square);
		return string.Join(" ", Squares().Where(s => At(s).Any(c => c == 'o' || c == 'x')).Order());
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

	[Fact]
	public void SelectMarksThePieceAndItsTargets() {
		Assert.Equal("e3 e4", Targets("e2"));
		Assert.Equal("w_p*", At("e2"));
		Assert.Equal(".o", At("e3"));
		Assert.Equal("", Targets("e7"));
		Assert.Equal("b_p*", At("e7"));
		Assert.Equal("", Targets("e4"));
		Moves("e2e4 d7d5");
		Assert.Equal("d5 e5", Targets("e4"));
		Assert.Equal("b_px", At("d5"));
	}

	[Fact]
	public void OnlyMovesThatKeepTheKingSafeAreMarked() {
		Moves("d2d4 e7e6 b1c3 f8b4");
		Assert.Equal("", Targets("c3"));

		Load();
		Moves("e2e4 e7e5 d2d3 f8b4");
		Assert.Contains("Check.", log.ToString());
		string[] own = Squares().Where(s => At(s).StartsWith("w_")).ToArray();
		Assert.Equal("b1c3 b1d2 c1d2 c2c3 d1d2 e1e2", string.Join(" ", own.SelectMany(s => Targets(s).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(t => s + t)).Order()));
	}

	[Fact]
	public void ClickOnATargetMoves() {
		Moves("g1f3");
		Assert.Equal("w_kn", At("f3"));
		Assert.Equal(".", At("g1"));
		Assert.Contains("black to move", Play.Show());
		Assert.Equal(2, game.gameHistory.Count);
	}

	[Fact]
	public void DragMovesOrPutsThePieceBack() {
		Run("press g1", "move e5");
		Assert.Equal("w_kn#", At("e5"));
		Run("release");
		Assert.Equal("w_kn", At("g1"));
		Run("drag g1 g3", "drag g1 i3");
		Assert.Equal("w_kn", At("g1"));
		Assert.Contains("white to move", Play.Show());
		Run("drag g1 f3");
		Assert.Equal("w_kn", At("f3"));
		Assert.Equal(".", At("g1"));
		Assert.Contains("black to move", Play.Show());

		// Released one cell below the board.
		Load();
		Moves("a2a4 h7h6 a1a3 h6h5");
		Run("drag a3 a0");
		Assert.Equal(("w_r", "."), (At("a3"), At("a1")));
		Assert.Contains("white to move", Play.Show());
	}

	[Fact]
	public void CaptureByClickAndByDropHidesTheTakenPiece() {
		Moves("e2e4 d7d5");
		GameObject pawn = game.GetCellState(3, 4);
		Moves("e4d5");
		Assert.Equal("w_p", At("d5"));
		Assert.False(pawn.activeSelf);
		Assert.DoesNotContain(pawn, game.blackPlayer);
		GameObject white = game.GetCellState(3, 4);
		Run("drag d8 d5");
		Assert.Equal("b_q", At("d5"));
		Assert.False(white.activeSelf);
		Assert.DoesNotContain(white, game.whitePlayer);
	}

	[Fact]
	public void CastlingMovesKingAndRook() {
		Moves("e2e4 e7e5 g1f3 g8f6 f1c4 f8c5");
		Assert.Equal("e2 f1 g1", Targets("e1"));
		Run("click g1");
		Assert.Equal(("w_k", "w_r", "."), (At("g1"), At("f1"), At("h1")));
		Moves("e8g8");
		Assert.Equal(("b_k", "b_r", "."), (At("g8"), At("f8"), At("h8")));

		Load();
		Moves("d2d4 d7d5 b1c3 b8c6 c1f4 c8f5 d1d2 d8d7 e1c1 e8c8");
		Assert.Equal(("w_k", "w_r", "."), (At("c1"), At("d1"), At("a1")));
		Assert.Equal(("b_k", "b_r", "."), (At("c8"), At("d8"), At("a8")));

		// Only b1 is attacked (by the f5 bishop): the king does not cross it.
		Load();
		Moves("c2c4 d7d6 d2d4 c8f5 b1a3 e7e6 c1f4 g8f6 d1d2 b8c6");
		Assert.Equal("c1 d1", Targets("e1"));

		// The a1 rook left the a-file on rank 3, never its corner.
		Load();
		Moves("h2h4 b8c6 h1h3 c6b8 h3a3 b8c6 a3b3 c6b8 b1c3 b8c6 d2d4 c6b8 c1f4 b8c6 d1d3 c6b8");
		Assert.Equal("c1 d1 d2", Targets("e1"));
	}

	[Fact]
	public void CastlingIsRefused() {
		Assert.Equal("", Targets("e1"));
		Moves("e2e4 e7e5 g1f3 g8f6 f1c4 f8c5 e1e2 b8c6 e2e1 c6b8");
		Assert.Equal("e2 f1", Targets("e1"));

		Load();
		Moves("e2e4 e7e5 g1f3 g8f6 f1c4 f8c5 h1g1 b8c6 g1h1 c6b8");
		Assert.Equal("e2 f1", Targets("e1"));

		// The h1 rook was taken on its corner.
		Load();
		Moves("h2h4 g7g5 h4g5 h7h6 g5h6 h8h6 g1f3 h6h1 e2e3 h1h5 f1e2 d7d6");
		Assert.Equal("f1", Targets("e1"));

		// The h3 bishop attacks f1, which the king may neither step on nor cross.
		Load();
		Moves("e2e4 d7d6 g2g3 c8h3 g1f3 a7a6 f1c4 a6a5");
		Assert.Equal("e2", Targets("e1"));

		// Black is in check from the b5 bishop.
		Load();
		Moves("e2e4 e7e5 g1f3 g8f6 d2d4 f8e7 c2c3 d7d6 f1b5");
		Assert.Equal("f8", Targets("e8"));
	}

	[Fact]
	public void PromotionReplacesThePawnWithTheChosenPiece() {
		Moves("a2a4 b7b5 a4b5 a7a6 b5a6 c8b7 a6b7 b8c6");
		Run("click b7", "click b8");
		Assert.Contains("promote to", Play.Show());
		Run("left");
		Assert.Equal("w_p", At("b8"));
		Run("queen");
		Assert.Equal("w_q", At("b8"));
		GameObject queen = game.GetCellState(1, 7);
		Assert.Contains(queen, game.whitePlayer);
		Assert.Same(queen, game.gameHistory[^1][1, 7]);
		Assert.DoesNotContain("promote to", Play.Show());
		Assert.Contains("black to move", Play.Show());

		// Taking the queen on c8, the new rook mates, which is judged once it is there.
		Load();
		Moves("a2a4 b7b5 a4b5 a7a6 b5a6 c8b7 a6b7 d8c8 b7c8");
		Assert.DoesNotContain("Checkmate.", log.ToString());
		Run("rook");
		Assert.Equal("w_r", At("c8"));
		Assert.Contains("Checkmate: white wins.", Play.Show());
	}

	[Fact]
	public void CheckmateEndsTheGame() {
		Moves("f2f3 e7e5 g2g4 d8h4");
		Assert.Contains("Checkmate.", log.ToString());
		Assert.True(game.gameOver);
		Assert.Contains("Checkmate: black wins.", Play.Show());

		// The same mate after stepping back and forth, which reorders the piece lists.
		Load();
		Moves("f2f3 e7e5 g2g4");
		Run("left", "right");
		Moves("d8h4");
		Assert.True(game.gameOver);

		// Stalemate: black has no legal move, but its king is not attacked.
		Load();
		Moves("e2e3 a7a5 d1h5 a8a6 h5a5 h7h5 h2h4 a6h6 a5c7 f7f6 c7d7 e8f7 d7b7 d8d3 b7b8 d3h7 b8c8 f7g6 c8e6");
		Assert.DoesNotContain("Checkmate.", log.ToString());
		Assert.False(game.gameOver);
		Assert.DoesNotContain("Checkmate:", Play.Show());
	}

	[Fact]
	public void ArrowKeysStepThroughTheHistory() {
		Run("left");
		Assert.Equal("w_p", At("e2"));
		Moves("e2e4 d7d5 e4d5 g8f6 g1f3 b8c6 f1c4 c6b8 e1f1");
		Run("left");
		Assert.Equal(("w_k", "."), (At("e1"), At("f1")));
		Assert.Equal("e2 f1 g1", Targets("e1"));
		Run("left", "left", "left", "left", "left", "left");
		Assert.Equal(("w_p", "b_p"), (At("e4"), At("d5")));
		Assert.Contains("white to move", Play.Show());
		Run("right");
		Assert.Equal(("w_p", "."), (At("d5"), At("e4")));
		Assert.Contains("black to move", Play.Show());
		Moves("b8c6");
		Run("right");
		Assert.Equal(("b_kn", "b_kn"), (At("c6"), At("g8")));
		Assert.Equal(5, game.gameHistory.Count);
		Run("press d2", "left");
		Assert.Equal("b_kn", At("c6"));
	}

	[Fact]
	public void HoverShowsTheBorderedCellWhileTheButtonIsHeld() {
		Run("press e2", "move e4");
		Assert.Equal("w_po#", At("e4"));
		Run("move e5");
		Assert.Equal((".o", "w_p#"), (At("e4"), At("e5")));
		Run("release", "click e2", "move e3");
		Assert.Equal(".o", At("e3"));
		Run("move e5");
		Assert.Equal(".", At("e5"));
	}

	[Fact]
	public void DrawFieldLogsRankByRank() {
		game.DrawField(game.gameField);
		string[] lines = log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal("|b_r||b_kn||b_b||b_q||b_k||b_b||b_kn||b_r|", lines[^8].Trim());
		Assert.Equal(string.Concat(Enumerable.Repeat("|#|", 8)), lines[^4].Trim());
		Assert.Equal("|w_r||w_kn||w_b||w_q||w_k||w_b||w_kn||w_r|", lines[^1].Trim());
	}
}
