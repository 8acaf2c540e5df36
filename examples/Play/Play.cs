// The console start. It does the engine's part: builds the objects and settings that the Unity
// scene would hold, runs the frames, turns each typed command into mouse, key or button input and
// prints the board as a player would see it.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Play {
	private const string Usage = "commands: press SQ, move SQ, release, click SQ, drag SQ SQ, left, right, queen, rook, bishop, knight";
	private static Sprite square, borderedSquare, dot, borderedDot;
	private static Game game;
	private static Board board;
	private static PiecePromotion menu;

	public static void Main() {
		Load();
		Console.Write(Show());
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (!Run(line)) {
				Console.WriteLine(Usage);
			}
			Console.Write(Show());
		}
	}

	/// <summary>
	/// Loads the scene into an empty one and runs its first frame, in which Game.Start sets up the
	/// board and the pieces.
	/// </summary>
	public static void Load() {
		Engine.Clear();
		square = new Sprite { name = "square" };
		borderedSquare = new Sprite { name = "bordered square" };
		dot = new Sprite { name = "dotted square" };
		borderedDot = new Sprite { name = "bordered dotted square" };

		GameObject controller = new GameObject("GameController") { tag = "GameController" };
		game = controller.AddComponent<Game>();
		GameObject boardObject = new GameObject("GameBoard") { tag = "GameBoard" };
		board = boardObject.AddComponent<Board>();
		board.white = new Vector4(240f, 217f, 181f, 1f);
		board.black = new Vector4(181f, 136f, 99f, 1f);
		board.dot = dot;

		GameObject cell = Engine.Prefab("Cell");
		cell.AddComponent<SpriteRenderer>().sprite = square;
		Cell cellScript = cell.AddComponent<Cell>();
		cellScript.borderedSquare = borderedSquare;
		cellScript.dotedSquare = dot;
		cellScript.borderedDotedSquare = borderedDot;
		board.boardCell = cell;

		PieceManager pieces = new GameObject("PieceManager").AddComponent<PieceManager>();
		pieces.pawn = Piece("pawn");
		pieces.rook = Piece("rook");
		pieces.bishop = Piece("bishop");
		pieces.knight = Piece("knight");
		pieces.queen = Piece("queen");
		pieces.king = Piece("king");

		GameObject menuObject = new GameObject("PiecePromotionMenu");
		menu = menuObject.AddComponent<PiecePromotion>();
		menu.game = controller;
		menu.board = boardObject;
		menu.pieceManger = pieces.gameObject;
		menu.queenButton = new GameObject("Queen").AddComponent<Button>();
		menu.rookButton = new GameObject("Rook").AddComponent<Button>();
		menu.bishopButton = new GameObject("Bishop").AddComponent<Button>();
		menu.knightButton = new GameObject("Knight").AddComponent<Button>();
		menuObject.SetActive(false);
		board.piecePromotionMenu = menuObject;

		game.board = boardObject;
		game.pieceManager = pieces.gameObject;
		game.wCheckmateText = Text("Checkmate: black wins.");
		game.bCheckmateText = Text("Checkmate: white wins.");
		Engine.Frame();
	}

	private static GameObject Piece(string name) {
		GameObject prefab = Engine.Prefab(name);
		prefab.tag = "Piece";
		prefab.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
		return prefab;
	}

	private static Text Text(string text) {
		Text component = new GameObject(text).AddComponent<Text>();
		component.text = text;
		component.gameObject.SetActive(false);
		return component;
	}

	/// <summary>
	/// Turns one command into input and runs its frames; false when the command is not known.
	/// </summary>
	public static bool Run(string command) {
		string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string verb = words.FirstOrDefault() ?? "";
		int squares = verb == "drag" ? 2 : verb is "press" or "move" or "click" ? 1 : 0;
		if (words.Length != squares + 1 || !words.Skip(1).All(IsSquare)) {
			return false;
		}
		switch (verb) {
			case "press": Mouse(words[1], true); break;
			case "move": Mouse(words[1], Input.mouseHeld); break;
			case "release": Mouse(null, false); break;
			case "click": Mouse(words[1], true); Mouse(null, false); break;
			case "drag": Mouse(words[1], true); Mouse(words[2], true); Mouse(null, false); break;
			case "left": case "right": Input.key = verb; Engine.Frame(); break;
			case "queen": Press(menu.queenButton); break;
			case "rook": Press(menu.rookButton); break;
			case "bishop": Press(menu.bishopButton); break;
			case "knight": Press(menu.knightButton); break;
			default: return false;
		}
		// One more frame, in which the scripts show what the last one changed (a checkmate text
		// after a promotion), as the next drawn frame would.
		Engine.Frame();
		return true;
	}

	private static bool IsSquare(string word) {
		return word.Length > 1 && char.IsAsciiLetterLower(word[0]) && int.TryParse(word.Substring(1), out _);
	}

	/// <summary>
	/// Puts the mouse on the centre of a square (a file letter and a rank number; a1 is column 0,
	/// row 0), sets the button and runs a frame.
	/// </summary>
	private static void Mouse(string square, bool held) {
		if (square != null) {
			Input.mousePosition = new Vector3((square[0] - 'a' + 0.5f) * 100f, (int.Parse(square.Substring(1)) - 0.5f) * 100f, 10f);
		}
		Input.mouseHeld = held;
		Engine.Frame();
	}

	/// <summary>
	/// A button can be pressed only while the promotion menu shows it.
	/// </summary>
	private static void Press(Button button) {
		if (menu.gameObject.activeSelf) {
			button.onClick.Invoke();
		}
		Engine.Frame();
	}

	/// <summary>
	/// The eight ranks, each square with the active piece on it or '.', then the cell's look:
	/// '*' selected, 'x' capture target, 'o' move target (dotted), '#' bordered; then the side to
	/// move, a checkmate text while it shows, and the promotion menu while it is open.
	/// </summary>
	public static string Show() {
		StringBuilder text = new StringBuilder();
		GameObject[] pieces = GameObject.FindGameObjectsWithTag("Piece");
		for (int row = 7; row >= 0; --row) {
			text.Append(row + 1).Append("  ");
			for (int col = 0; col < 8; ++col) {
				GameObject piece = pieces.FirstOrDefault(p => Math.Floor(p.transform.position.x + 4f) == col && Math.Floor(p.transform.position.y + 4f) == row);
				SpriteRenderer cell = board.board[col, row].GetComponent<SpriteRenderer>();
				string look = (cell.color == Color.yellow ? "*" : "") + (cell.color == Color.red ? "x" : "")
					+ (cell.sprite == dot || cell.sprite == borderedDot ? "o" : "")
					+ (cell.sprite == borderedSquare || cell.sprite == borderedDot ? "#" : "");
				text.Append(((piece?.name ?? ".") + look).PadRight(7));
			}
			text.AppendLine();
		}
		text.AppendLine("   a      b      c      d      e      f      g      h");
		text.AppendLine(game.currentPlayer == 'w' ? "white to move" : "black to move");
		foreach (Text checkmate in new[] { game.wCheckmateText, game.bCheckmateText }.Where(t => t.gameObject.activeSelf)) {
			text.AppendLine(checkmate.text);
		}
		if (menu.gameObject.activeSelf) {
			text.AppendLine("promote to: queen, rook, bishop or knight");
		}
		return text.ToString();
	}
}
