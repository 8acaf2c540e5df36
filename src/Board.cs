using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the 8x8 grid, computes piece moves by tagging cells "Active" (empty target) or "Attacked"
/// (capture), filters moves that leave the own king attacked, and runs castling and checkmate
/// detection after each move.
/// </summary>
public class Board: MonoBehaviour {

	/// <summary>
	/// Colour channels are on a 0-255 scale and divided by 255 in CreateBoard; the fourth component
	/// is alpha and is used as given.
	/// </summary>
	public Vector4 white = new Vector4(255f, 255f, 255f, 1f);
	public Vector4 black = new Vector4(0f, 0f, 0f, 1f);

	public GameObject boardCell;
	public GameObject piecePromotionMenu;

	private Color brightCellColor;
	private Color darkCellColor;
	/// <summary>
	/// Cell (i, j) sits at world (i - 3.5, j - 3.5), so the board is centred on the origin; (0,0)
	/// is at (-3.5,-3.5).
	/// </summary>
	private float offset = 3.5f;

	private Game gs;

	public GameObject[,] board = new GameObject[8, 8];
	private List<GameObject> attackedCellsList = new List<GameObject>();
	/// <summary>
	/// Capture targets that survive the king-safety filter; CheckForCheckmate counts this list and
	/// activeCellsList as the legal moves of the side to move.
	/// </summary>
	private List<GameObject> legalAttackedCellsList = new List<GameObject>();
	private List<GameObject> activeCellsList = new List<GameObject>();
	/// <summary>
	/// While true, HighlightCell only collects capture cells into attackedCellsList and leaves the
	/// board untouched; IsKingAttacked uses this to scan enemy replies without changing the
	/// highlights.
	/// </summary>
	private bool noHighlight = false;

	/// <summary>
	/// Index 0 is the a-file rook, 1 the king, 2 the h-file rook; a side may castle only while the
	/// king flag and the matching rook flag are still true.
	/// </summary>
	public bool[] whiteCastle = new bool[3] { true, true, true };
	public bool[] blackCastle = new bool[3] { true, true, true };

	public Sprite dot;
	private Sprite square;

	/// <summary>
	/// Creates the board.
	/// </summary>
	public void CreateBoard() {
		GameObject gameobj = GameObject.FindGameObjectWithTag("GameController");
		gs = gameobj.GetComponent<Game>();
		brightCellColor = new Color(white[0] / 255f, white[1] / 255f, white[2] / 255f, white[3]);
		darkCellColor = new Color(black[0] / 255f, black[1] / 255f, black[2] / 255f, black[3]);

		for (int i = 0; i < 8; i++) {
			for (int j = 0; j < 8; j++) {
				board[i, j] = Instantiate(boardCell, new Vector3(i - offset, j - offset, 0), Quaternion.identity);
				board[i, j].transform.parent = transform;
				if ((i + j) % 2 == 0) {
					board[i, j].GetComponent<SpriteRenderer>().color = darkCellColor;
				} else {
					board[i, j].GetComponent<SpriteRenderer>().color = brightCellColor;
				}
			}
		}

		// Saves the cell prefab's default sprite so ResetCell can put it back after a dot was
		// drawn.
		square = board[0, 0].GetComponent<SpriteRenderer>().sprite;
	}

	public void ResetCells() {
		for (int i = 0; i < 8; i++) {
			for (int j = 0; j < 8; j++) {
				ResetCell(board[i, j], i, j);
			}
		}
	}

	/// <summary>
	/// Puts a cell back to its checkerboard colour and plain sprite, and clears its tag and piece
	/// reference, so it is no longer a move target.
	/// </summary>
	public void ResetCell(GameObject obj, int x, int y) {
		if ((x + y) % 2 == 0) {
			obj.GetComponent<SpriteRenderer>().color = darkCellColor;
		} else {
			obj.GetComponent<SpriteRenderer>().color = brightCellColor;
		}
		obj.GetComponent<SpriteRenderer>().sprite = square;
		obj.GetComponent<Cell>().reference = null;
		obj.tag = "Untagged";
	}

	/// <summary>
	/// Выделение допустимых ходов в зависимости от типа фигуры
	/// </summary>
	/// <param name="obj">Объект по которому нажали</param>
	/// <param name="x">Номер ячейки по х</param>
	/// <param name="y">Номер ячейки по у</param>
	public void PossibleMoves(GameObject obj, int x, int y) {
		switch (obj.name) {
			case "w_p":
				PawnMoves(obj, x, y, 1);
				break;
			case "b_p":
				PawnMoves(obj, x, y, -1);
				break;
			case "w_r":
			case "b_r":
				RookMoves(obj, x, y);
				break;
			case "w_b":
			case "b_b":
				BishopMoves(obj, x, y);
				break;
			case "w_kn":
			case "b_kn":
				KnightMoves(obj, x, y);
				break;
			case "w_q":
			case "b_q":
				QueenMoves(obj, x, y);
				break;
			case "w_k":
			case "b_k":
				KingMoves(obj, x, y);
				break;
		}
		// Skipped during a king-safety scan, since RemoveWrongMoves itself calls IsKingAttacked,
		// which calls back into this method.
		if (!noHighlight) {
			RemoveWrongMoves();
		}
	}

	/// <summary>
	/// Вычисление ходов для пешки 
	/// </summary>
	/// <param name="obj">Объект который проверяем </param>
	/// <param name="x">Координата х Объекта</param>
	/// <param name="y">Координата у Объекта</param>
	/// <param name="dir">Направление атаки (1 - вперед для белых, -1 назад для черных)</param>
	private void PawnMoves(GameObject obj, int x, int y, int dir) {
		if (gs.CheckCell(x, y + dir) && gs.GetCellState(x, y + dir) == null) {
			HighlightCell(x, y + dir, false, obj);
			// The double step is allowed only from the starting rank: rank 1 for white, rank 6 for
			// black, and only when the single step is also free.
			if (obj.name == "w_p" && y == 1) {
				if (gs.CheckCell(x, y + dir * 2) && gs.GetCellState(x, y + dir * 2) == null) {
					HighlightCell(x, y + dir * 2, false, obj);
				}
			}
			if (obj.name == "b_p" && y == 6) {
				if (gs.CheckCell(x, y + dir * 2) && gs.GetCellState(x, y + dir * 2) == null) {
					HighlightCell(x, y + dir * 2, false, obj);
				}
			}

		}
		if (gs.CheckCell(x - 1, y + dir) && gs.GetCellState(x - 1, y + dir) != null) {
			if (IsEnemy(obj.name, gs.GetCellState(x - 1, y + dir).name)) {
				HighlightCell(x - 1, y + dir, true, obj);
			}
		}
		if (gs.CheckCell(x + 1, y + dir) && gs.GetCellState(x + 1, y + dir) != null) {
			if (IsEnemy(obj.name, gs.GetCellState(x + 1, y + dir).name)) {
				HighlightCell(x + 1, y + dir, true, obj);
			}
		}
	}

	private void RookMoves(GameObject obj, int x, int y) {
		Line(0, 1, obj);
		Line(0, -1, obj);
		Line(-1, 0, obj);
		Line(1, 0, obj);
	}
	private void BishopMoves(GameObject obj, int x, int y) {
		Line(1, 1, obj);
		Line(1, -1, obj);
		Line(-1, 1, obj);
		Line(-1, -1, obj);
	}
	private void KnightMoves(GameObject obj, int x, int y) {
		LShape(1, 2, obj);
		LShape(1, -2, obj);
		LShape(-1, 2, obj);
		LShape(-1, -2, obj);
		LShape(2, 1, obj);
		LShape(2, -1, obj);
		LShape(-2, 1, obj);
		LShape(-2, -1, obj);

	}
	private void QueenMoves(GameObject obj, int x, int y) {
		Line(0, 1, obj);
		Line(0, -1, obj);
		Line(-1, 0, obj);
		Line(1, 0, obj);
		Line(1, 1, obj);
		Line(1, -1, obj);
		Line(-1, 1, obj);
		Line(-1, -1, obj);
	}
	private void KingMoves(GameObject obj, int x, int y) {
		// Castle works on the side to move, so CheckForCheck's scan of the other king skips it.
		if (!noHighlight && obj.name[0] == gs.currentPlayer) {
			Castle();
		}
		Point(1, 0, obj);
		Point(0, 1, obj);
		Point(-1, 0, obj);
		Point(0, -1, obj);
		Point(1, 1, obj);
		Point(-1, 1, obj);
		Point(1, -1, obj);
		Point(-1, -1, obj);
	}

	/// <summary>
	/// Движение по линии
	/// </summary>
	/// <param name="dir_x">Направление по х</param>
	/// <param name="dir_y">Направление по у</param>
	/// <param name="obj">Объект который проверяем</param>
	private void Line(int dir_x, int dir_y, GameObject obj) {
		int new_x = GetObjectX(obj) + dir_x;
		int new_y = GetObjectY(obj) + dir_y;

		// Slides until the edge or the first occupied cell; that blocker is highlighted only when
		// it belongs to the other side.
		while ((gs.CheckCell(new_x, new_y) && gs.GetCellState(new_x, new_y) == null)) {
			HighlightCell(new_x, new_y, false, obj);
			new_x += dir_x;
			new_y += dir_y;
		}
		if (gs.CheckCell(new_x, new_y) && gs.GetCellState(new_x, new_y) != null) {
			if (IsEnemy(gs.GetCellState(new_x, new_y).name, obj.name)) {
				HighlightCell(new_x, new_y, true, obj);
			}
		}
	}
	/// <summary>
	/// Движение буквой Г
	/// </summary>
	/// <param name="dir_x">Направление по х</param>
	/// <param name="dir_y">Направление по у</param>
	/// <param name="obj">Объект который проверяем</param>
	private void LShape(int dir_x, int dir_y, GameObject obj) {
		int new_x = GetObjectX(obj) + dir_x;
		int new_y = GetObjectY(obj) + dir_y;

		if (gs.CheckCell(new_x, new_y) && gs.GetCellState(new_x, new_y) == null) {
			HighlightCell(new_x, new_y, false, obj);
		}

		if (gs.CheckCell(new_x, new_y) && gs.GetCellState(new_x, new_y) != null) {
			if (IsEnemy(gs.GetCellState(new_x, new_y).name, obj.name)) {
				HighlightCell(new_x, new_y, true, obj);
			}
		}
	}
	/// <summary>
	/// Поставить точку
	/// </summary>
	/// <param name="dir_x">Направление по х</param>
	/// <param name="dir_y">Направление по у</param>
	/// <param name="obj">Объект который проверяем</param>
	private void Point(int dir_x, int dir_y, GameObject obj) {
		int new_x = GetObjectX(obj) + dir_x;
		int new_y = GetObjectY(obj) + dir_y;

		if (gs.CheckCell(new_x, new_y) && gs.GetCellState(new_x, new_y) == null) {
			HighlightCell(new_x, new_y, false, obj);
		}

		if (gs.CheckCell(new_x, new_y) && gs.GetCellState(new_x, new_y) != null) {
			if (IsEnemy(gs.GetCellState(new_x, new_y).name, obj.name)) {
				HighlightCell(new_x, new_y, true, obj);
			}
		}
	}
	/// <summary>
	/// Проверка клеток не подставляющих короля под атаку,
	/// обработка скрытых атак
	/// </summary>
	private void RemoveWrongMoves() {
		GameObject[] attackedCells = GameObject.FindGameObjectsWithTag("Attacked");
		GameObject[] activeCells = GameObject.FindGameObjectsWithTag("Active");
		for (int i = 0; i < attackedCells.Length; ++i) {
			if (IsKingAttacked(attackedCells[i])) {
				int x = GetObjectX(attackedCells[i]);
				int y = GetObjectY(attackedCells[i]);
				ResetCell(attackedCells[i], x, y);
			} else {
				legalAttackedCellsList.Add(attackedCells[i]);
			}
		}

		for (int i = 0; i < activeCells.Length; ++i) {
			if (IsKingAttacked(activeCells[i])) {
				int x = GetObjectX(activeCells[i]);
				int y = GetObjectY(activeCells[i]);
				ResetCell(activeCells[i], x, y);
			} else {
				activeCellsList.Add(activeCells[i]);
			}
		}
	}

	/// <summary>
	/// Temporarily plays the reference piece onto the cell, lists every enemy capture, and reports
	/// whether one lands on the current player's king; the board is restored before returning.
	/// </summary>
	private bool IsKingAttacked(GameObject cell) {
		attackedCellsList.Clear();
		noHighlight = true;
		GameObject refObj = cell.GetComponent<Cell>().reference;
		int old_x = GetObjectX(refObj);
		int old_y = GetObjectY(refObj);

		int new_x = GetObjectX(cell);
		int new_y = GetObjectY(cell);

		// Kept so a captured piece can be put back afterwards and left out of the enemy scan,
		// because it would be off the board after the trial move.
		GameObject attackedObj = gs.GetCellState(new_x, new_y);

		gs.EmptyCell(old_x, old_y);
		gs.SetPosition(refObj, new_x, new_y);


		GameObject[] enemy_pieces;
		if (gs.currentPlayer == 'w') {
			enemy_pieces = gs.blackPlayer;
		} else {
			enemy_pieces = gs.whitePlayer;
		}

		for (int i = 0; i < enemy_pieces.Length; ++i) {
			if (enemy_pieces[i] != null) {
				if (enemy_pieces[i] != attackedObj) {
					int x = GetObjectX(enemy_pieces[i]);
					int y = GetObjectY(enemy_pieces[i]);
					PossibleMoves(enemy_pieces[i], x, y);
				}
			}
		}

		bool isKingAttacked = false;
		foreach (GameObject obj in attackedCellsList) {
			int x = GetObjectX(obj);
			int y = GetObjectY(obj);
			// The enemy's capture list from this trial position is compared with the current
			// player's king, e.g. "w" + "_k" gives "w_k".
			if (gs.GetCellState(x, y).name == gs.currentPlayer + "_k") {
				isKingAttacked = true;
				break;
			}
		}

		gs.EmptyCell(new_x, new_y);
		gs.SetPosition(refObj, old_x, old_y);
		// Writes back the captured piece, or null when the cell was empty, so gameField matches
		// its state before the trial move.
		gs.SetPosition(attackedObj, new_x, new_y);

		noHighlight = false;
		return isKingAttacked;
	}

	/// <summary>
	/// Выделить клетку
	/// </summary>
	/// <param name="x">Номер ячейки по х</param>
	/// <param name="y">Номер ячейки по у</param>
	/// <param name="attack">Является ли атакой</param>
	/// <param name="obj">Объект который проверяем</param>
	private void HighlightCell(int x, int y, bool attack, GameObject obj) {
		if (noHighlight) {
			if (attack == true) {
				attackedCellsList.Add(board[x, y]);
			}
		} else {
			if (attack == true) {
				board[x, y].GetComponent<SpriteRenderer>().color = Color.red;
				board[x, y].tag = "Attacked";
			} else {
				board[x, y].GetComponent<SpriteRenderer>().sprite = dot;
				board[x, y].tag = "Active";
			}
			board[x, y].GetComponent<Cell>().reference = obj;
		}
	}

	/// <summary>
	/// Adds the king's castling target (c- or g-file) if the flags allow, the squares between are
	/// empty, and neither those squares nor the king's square are attacked.
	/// </summary>
	private void Castle() {
		bool castle = true;
		bool castleShort;
		bool castleKing;
		bool castleLong;
		int dir_y;

		if (gs.currentPlayer == 'w') {
			castleLong = whiteCastle[0];
			castleKing = whiteCastle[1];
			castleShort = whiteCastle[2];
			dir_y = 0;
		} else {
			castleLong = blackCastle[0];
			castleKing = blackCastle[1];
			castleShort = blackCastle[2];
			dir_y = 7;
		}

		if (castleLong && castleKing) {
			for (int i = 3; i > 0; --i) {
				// Each square the king crosses is tested as if the king stood on it, so a castle
				// through an attacked square is refused; the b-file square need only be empty.
				board[i, dir_y].GetComponent<Cell>().reference = gs.GetCellState(4, dir_y);
				if (gs.GetCellState(i, dir_y) != null || i > 1 && IsKingAttacked(board[i, dir_y])) {
					castle = false;
				}
				// The check leaves no highlight on the square; it becomes a target only through
				// the king's normal moves.
				ResetCell(board[i, dir_y], i, dir_y);
			}
			board[4, dir_y].GetComponent<Cell>().reference = gs.GetCellState(4, dir_y);
			if (IsKingAttacked(board[4, dir_y])) {
				castle = false;
			}
			if (castle) {
				HighlightCell(2, dir_y, false, gs.GetCellState(4, dir_y));
			}
		}
		castle = true;

		if (castleKing && castleShort) {
			for (int i = 5; i < 7; ++i) {
				board[i, dir_y].GetComponent<Cell>().reference = gs.GetCellState(4, dir_y);
				if (gs.GetCellState(i, dir_y) != null || IsKingAttacked(board[i, dir_y])) {
					castle = false;
				}
				ResetCell(board[i, dir_y], i, dir_y);
			}
			board[4, dir_y].GetComponent<Cell>().reference = gs.GetCellState(4, dir_y);
			if (IsKingAttacked(board[4, dir_y])) {
				castle = false;
			}
			if (castle) {
				HighlightCell(6, dir_y, false, gs.GetCellState(4, dir_y));
			}
		}
	}

	private int GetObjectX(GameObject obj) {
		// Casting truncates toward zero; piece positions are whole numbers minus 3.5, so adding
		// the offset gives the exact index.
		return (int) (obj.transform.position.x + offset);
	}
	private int GetObjectY(GameObject obj) {
		return (int) (obj.transform.position.y + offset);
	}
	/// <summary>
	/// Является ли вражеским объект
	/// </summary>
	/// <param name="a">Объект 1</param>
	/// <param name="b">Объект 2</param>
	private bool IsEnemy(string a, string b) {
		// Sides are told apart by the first letter of the name, 'w' or 'b'.
		if (a[0] == b[0]) {
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Перемещение объекта, его рокировка и проверка на шах и мат
	/// </summary>
	/// <param name="obj">Объект</param>
	/// <param name="x">Новые координаты ячейки по х</param>
	/// <param name="y">Новые координаты ячейки по у</param>
	/// <param name="ref_x">Старые координаты ячейки по х</param>
	/// <param name="ref_y">Старые координаты ячейки по у</param>
	public void Move(GameObject obj, int x, int y, int ref_x, int ref_y) {
		if (obj.name == gs.currentPlayer + "_k") {
			// The king moving more than one file can only be a castle, so the rook moves with it.
			if (Mathf.Abs(ref_x - x) > 1) {
				CastleMove(ref_x, x);
			}
		}
		if (obj.name == gs.currentPlayer + "_p") {
			if (obj.name[0] == 'w' && y == 7 || obj.name[0] == 'b' && y == 0) {
				Promote(x, y);
			}
		}
		// The board array is updated before ChangePlayer and CheckForCheckmate, which read the new
		// position and judge it for the side now to move.
		gs.EmptyCell(ref_x, ref_y);
		gs.SetPosition(obj, x, y);
		obj.transform.position = new Vector3(x - offset, y - offset, -1);

		CastleState(obj, ref_x, ref_y);
		CastleState(obj, x, y);
		ChangePlayer();
		ResetCells();
		CheckForCheckmate();
		// Saved last, so the history entry has the new position, castling flags and a current
		// player that matches the move number's parity.
		gs.SavePosition();
	}

	private void CastleMove(int ref_x, int x) {
		int dir_y;
		if (gs.currentPlayer == 'w') {
			dir_y = 0;
		} else {
			dir_y = 7;
		}
		if (x > ref_x) {
			GameObject shortRook = gs.GetCellState(7, dir_y);
			gs.EmptyCell(7, dir_y);
			// The rook lands next to the king on the inside, e.g. king to file 6 puts the h-rook
			// on file 5.
			gs.SetPosition(shortRook, x - 1, dir_y);
			shortRook.transform.position = new Vector3(x - 1 - offset, dir_y - offset, -1);
		}
		if (x < ref_x) {
			GameObject longRook = gs.GetCellState(0, dir_y);
			gs.EmptyCell(0, dir_y);
			gs.SetPosition(longRook, x + 1, dir_y);
			longRook.transform.position = new Vector3(x + 1 - offset, dir_y - offset, -1);
		}

	}

	private void Promote(int x, int y) {
		PiecePromotion pp = piecePromotionMenu.GetComponent<PiecePromotion>();
		StartCoroutine(pp.Dialog(gs.currentPlayer.ToString(), x, y));
	}

	/// <summary>
	/// Проверка трогал ли игрок короля, ладью
	/// для определения возможности рокировки
	/// </summary>
	/// <param name="obj">Объект</param>
	/// <param name="x">Координата ячейки по х</param>
	/// <param name="y">Координата ячейки по у</param>
	private void CastleState(GameObject obj, int x, int y) {
		// A move from or onto a rook's corner (the rook leaving or taken there) ends castling on
		// that side only; any king move ends it for both.
		if (x == 0 && y == 0) {
			whiteCastle[0] = false;
		}
		if (x == 7 && y == 0) {
			whiteCastle[2] = false;
		}
		if (x == 0 && y == 7) {
			blackCastle[0] = false;
		}
		if (x == 7 && y == 7) {
			blackCastle[2] = false;
		}
		if (obj.name == "w_k") {
			whiteCastle[1] = false;
		}
		if (obj.name == "b_k") {
			blackCastle[1] = false;
		}
	}

	private void ChangePlayer() {
		if (gs.currentPlayer == 'w') {
			gs.currentPlayer = 'b';
		} else {
			gs.currentPlayer = 'w';
		}
	}

	/// <summary>
	/// Returns true when a piece of the side that just moved attacks the current player's king; the
	/// highlights this makes are cleared before returning.
	/// </summary>
	private bool CheckForCheck() {
		GameObject[] activePieces;
		if (gs.currentPlayer == 'b') {
			activePieces = gs.whitePlayer;
		} else {
			activePieces = gs.blackPlayer;
		}
		for (int i = 0; i < activePieces.Length; ++i) {
			if (activePieces[i] != null) {
				int x = GetObjectX(activePieces[i]);
				int y = GetObjectY(activePieces[i]);

				PossibleMoves(activePieces[i], x, y);
			}
		}
		GameObject[] attackedCells = GameObject.FindGameObjectsWithTag("Attacked");
		bool kingAttacked = false;
		for (int j = 0; j < attackedCells.Length; j++) {
			int x = GetObjectX(attackedCells[j]);
			int y = GetObjectY(attackedCells[j]);
			if (gs.GetCellState(x, y).name == gs.currentPlayer + "_k") {
				kingAttacked = true;
			}
		}

		ResetCells();
		return kingAttacked;
	}

	/// <summary>
	/// Определение шаха и мата
	/// </summary>
	public void CheckForCheckmate() {
		GameObject[] activePieces;
		if (gs.currentPlayer == 'w') {
			activePieces = gs.whitePlayer;
		} else {
			activePieces = gs.blackPlayer;
		}
		activeCellsList.Clear();
		legalAttackedCellsList.Clear();
		for (int i = 0; i < activePieces.Length; ++i) {
			if (activePieces[i] != null) {
				int x = GetObjectX(activePieces[i]);
				int y = GetObjectY(activePieces[i]);
				PossibleMoves(activePieces[i], x, y);
			}
		}
		Debug.Log(String.Format("attacked: {0}, active: {1}",
			legalAttackedCellsList.Count, activeCellsList.Count));
		// Only no legal move with the king attacked is checkmate. The moves are counted first,
		// since CheckForCheck adds to the same lists.
		bool noMove = legalAttackedCellsList.Count == 0 && activeCellsList.Count == 0;
		bool check = CheckForCheck();
		if (noMove && check) {
			gs.gameOver = true;
			Debug.Log("Checkmate.");
		} else {
			if (check) {
				Debug.Log("Check.");
			}
		}
		ResetCells();
	}
}
