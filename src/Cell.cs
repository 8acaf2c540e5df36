/*
 * Turns mouse input on one board square into selection, dragging and moves. A press on a plain
 * square picks up the piece there, shows its moves through Board.PossibleMoves and starts a drag
 * that Update follows each frame. A press or a drop on a square tagged Active or Attacked by Board
 * moves the remembered piece there. Any other drop snaps the piece back.
 */
using UnityEngine;

public class Cell : MonoBehaviour {

/// <summary>
/// The piece this square acts for. Board.HighlightCell stores the piece that may move here, and a
/// press on a plain square stores the piece picked up.
/// </summary>
public GameObject reference;

	// x, y - координаты ячейки
	private int x = -1, y = -1;
	private float offset = 3.5f;

	private Color originalColor;
	private bool drag = false;

	private Game gs;
	private Board bs;

	private Sprite square;
	public Sprite borderedSquare;
	public Sprite dotedSquare;
	public Sprite borderedDotedSquare;

	private void Start() {
		originalColor = GetComponent<SpriteRenderer>().color;
		GameObject gameobj = GameObject.FindGameObjectWithTag("GameController");
		GameObject boardobj = GameObject.FindGameObjectWithTag("GameBoard");

		gs = gameobj.GetComponent<Game>();
		bs = boardobj.GetComponent<Board>();
		// World centres run from -3.5 to 3.5, so adding 3.5 gives indices 0 to 7; a square at
		// (0.5, -3.5) is (4, 0).
		x = (int)(transform.position.x + offset);
		y = (int)(transform.position.y + offset);

		square = GetComponent<SpriteRenderer>().sprite;
	}

	private void Update() {
		if (drag) {
			Drag();
		}
	}
	private void Drag() {
		gs.pause = true;
		// Получаем мышь нажатую
		Vector3 mousePos = Input.mousePosition;
		// Получаем её кординаты в 2D
		Vector3 place = Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 10));
		// Ставим нашему обьекту кордер места куда мы нажали
		reference.transform.position = new Vector3(place.x, place.y, -2f);

	}
	// Возвращает координаты ячейки
	private int GetBoardX(float x) {
		// Adds 0.5 so a drop point rounds to the nearest cell; the floor makes points left of or
		// below the board negative.
		return Mathf.FloorToInt(x + offset + 0.5f);
	}

	private int GetBoardY(float y) {
		return Mathf.FloorToInt(y + offset + 0.5f);
	}
	// При нажатии мышью
	private void OnMouseDown() {
		// The tag left by Board's highlighting decides the action: Active is a plain move,
		// Attacked a capture, anything else a new selection.
		if (tag == "Active") {
			int ref_x = (int) (reference.transform.position.x + offset);
			int ref_y = (int) (reference.transform.position.y + offset);
			bs.Move(reference, x, y, ref_x, ref_y);
		}
		else if (tag == "Attacked") {
			int ref_x = (int) (reference.transform.position.x + offset);
			int ref_y = (int) (reference.transform.position.y + offset);

			// The taken piece leaves the field and its side's array before Board.Move, so the mate
			// scan no longer sees it. It is hidden, not destroyed, so LoadPosition can show it
			// again.
			GameObject attackedObj = gs.GetCellState(x, y);
			gs.EmptyCell(x, y);
			gs.RemoveFromPlayer(attackedObj);

			attackedObj.SetActive(false);

			bs.Move(reference, x, y, ref_x, ref_y);
		}
		else {
			bs.ResetCells();
			GameObject obj = gs.GetCellState(x, y);
			if (obj != null) {
				reference = obj;
				drag = true;
				GetComponent<SpriteRenderer>().color = Color.yellow;
				// A piece of the side not to move can still be dragged, but nothing is
				// highlighted, so its drop snaps back.
				if (YourTurn(obj)) {
					if (!gs.pause) {
						bs.PossibleMoves(obj, x, y);
					}
				}
			}
		}
	}
	// При отпускании мыши
	private void OnMouseUp() {
		// Ends the pause that a drag set, but not the one of an open promotion menu.
		gs.pause = bs.piecePromotionMenu.activeSelf;
		drag = false;
		if (reference == null) {
			return;
		}
		Vector3 mousePos = Input.mousePosition;
		Vector3 dropPlace = Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 10));
		// A release on the pressed square only puts the piece back and keeps the highlights, so a
		// plain click leaves the move dots showing for a second click.
		if (GetBoardX(dropPlace.x) == x && GetBoardY(dropPlace.y) == y) {
			reference.transform.position = new Vector3(x - offset, y - offset, -1);
			return;
		}
		GameObject toCell = null;
		// Rounded indices outside 0..7 mean a drop off the board; x = -4.2 gives floor(-0.2) = -1.
		if (GetBoardX(dropPlace.x) > -1 && GetBoardX(dropPlace.x) < 8 && GetBoardY(dropPlace.y) > -1 && GetBoardY(dropPlace.y) < 8) {
			toCell = bs.board[GetBoardX(dropPlace.x), GetBoardY(dropPlace.y)];
		}
		else {
			reference.transform.position = new Vector3(x - offset, y - offset, -1);
			bs.ResetCells();
			return;
		}
		// Unity sends OnMouseUp to the square that got the press, so x and y here are the origin
		// and the drop square is the target.
		if (toCell.tag == "Active") {
			bs.Move(reference, GetBoardX(dropPlace.x), GetBoardY(dropPlace.y), x, y);
		}
		else if (toCell.tag == "Attacked") {
			int ref_x = GetBoardX(dropPlace.x);
			int ref_y = GetBoardY(dropPlace.y);
			GameObject attackedObj = gs.GetCellState(ref_x, ref_y);
			gs.EmptyCell(ref_x, ref_y);
			gs.RemoveFromPlayer(attackedObj);

			attackedObj.SetActive(false);
			bs.Move(reference, ref_x, ref_y, x, y);
		}
		else {
			reference.transform.position = new Vector3(x - offset, y - offset, -1);
			bs.ResetCells();
		}
	}

	/// <summary>
	/// Проверка того, что ход принадлежит текущему игроку
	/// </summary>
	/// <param name="obj">Фигура</param>
	private bool YourTurn(GameObject obj) {
		if (obj.name[0] == gs.currentPlayer) {
			return true;
		} else {
			return false;
		}
	}

	private void OnMouseOver() {
		if (Input.GetMouseButton(0)) {
			if (tag == "Active") {
				GetComponent<SpriteRenderer>().sprite = borderedDotedSquare;
			}
			else {
				GetComponent<SpriteRenderer>().sprite = borderedSquare;
			}
		}
		else {
			if (tag == "Active") {
				GetComponent<SpriteRenderer>().sprite = dotedSquare;
			}
			else {
				GetComponent<SpriteRenderer>().sprite = square;
			}
		}
	}
	
	private void OnMouseExit() {
		if (tag == "Active") {
			GetComponent<SpriteRenderer>().sprite = dotedSquare;
		}
		else {
			GetComponent<SpriteRenderer>().sprite = square;
		}
	}
}
