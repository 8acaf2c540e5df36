/*
 * Keeps the logical position and the move history. gameField holds piece objects by [x, y], the
 * two player arrays list each side's pieces, and currentPlayer is 'w' or 'b'. SavePosition runs at
 * the end of Board.Move and stores copies of gameField and Board's castling flags. The arrow keys
 * step moveNumber through those snapshots, and LoadPosition rebuilds the arrays, transforms and
 * flags from one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Game: MonoBehaviour {
	// Массивы фигур игроков
	public GameObject[] whitePlayer = new GameObject[16];
	public GameObject[] blackPlayer = new GameObject[16];
	//Игровое поле
	public GameObject[,] gameField = new GameObject[8, 8];
	//Текущий игрок
	public char currentPlayer = 'w';
	public GameObject board;
	public GameObject pieceManager;
	public Text wCheckmateText;
	public Text bCheckmateText;
	public bool gameOver = false;
	public bool check = false;
	public bool pause = false;
	public List<GameObject[,]> gameHistory = new List<GameObject[,]>();
	/// <summary>
	/// Normally one past the newest snapshot: after the start and one move it is 2, with two
	/// snapshots.
	/// </summary>
	public int moveNumber = 0;
	private List<bool[]> whiteCastleHistory = new List<bool[]>();
	private List<bool[]> blackCastleHistory = new List<bool[]>();
	//Для корректного отображения направления игровой доски
	//из-за разницы в центрах координат
	private float offset = -3.5f;

	void Start() {
		Preparation();
	}

	void Update() {
		if (!pause) {
			if (Input.GetKeyDown("left")) {
				MoveBack();
			}
			if (Input.GetKeyDown("right")) {
				MoveForward();
			}
		}
		// Board passes the turn before testing for mate, so the side to move is the one left
		// without moves, and its text is shown.
		if (gameOver) {
			if (currentPlayer == 'b') {
				bCheckmateText.gameObject.SetActive(true);
			}
			else {
				wCheckmateText.gameObject.SetActive(true);
			}
		}
		else {
			bCheckmateText.gameObject.SetActive(false);
			wCheckmateText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Настройка, создание доски и установка объектов
	/// </summary>
	private void Preparation() {
		board.GetComponent<Board>().CreateBoard();
		pieceManager.GetComponent<PieceManager>().SetupPieces(gameField, whitePlayer, blackPlayer);

		SavePosition();
	}
	/// <summary>
	/// Обработка шага назад
	/// </summary>
	void MoveBack() {
		if (moveNumber == 0) {
			return;
		}
		// With the newest snapshot on screen, moveNumber is one past it, so an extra step is
		// needed. With 3 snapshots it goes from 3 to 1, loading the previous position.
		if (moveNumber == gameHistory.Count && moveNumber > 1) {
			--moveNumber;
		}
		--moveNumber;
		LoadPosition(moveNumber, true);
		gameOver = false;
	}
	/// <summary>
	/// Обработка шага вперад
	/// </summary>
	void MoveForward() {
		if ((moveNumber+1) >= gameHistory.Count) {
			return;
		}
		++moveNumber;
		LoadPosition(moveNumber, false);

		// Reaching the newest snapshot restores the one-past-the-end value, so SavePosition
		// appends without cutting history.
		if (moveNumber == gameHistory.Count - 1) {
			++moveNumber;
		}
	}
	/// <summary>
	/// Сохраняем историю ходов
	/// </summary>
	public void SavePosition() {
		// A move made while viewing an older snapshot drops every later one first. With moveNumber
		// 0 and 2 snapshots, only index 0 stays, and the new one lands at 1.
		if (moveNumber < gameHistory.Count) {
			++moveNumber;
			while (gameHistory.Count > moveNumber) {
				gameHistory.RemoveAt(moveNumber);
				whiteCastleHistory.RemoveAt(moveNumber);
				blackCastleHistory.RemoveAt(moveNumber);
			}
		}
		// Clone copies the array, not the pieces, so a snapshot records which object stood where;
		// positions come back from the indices.
		gameHistory.Add(gameField.Clone() as GameObject[,]);

		whiteCastleHistory.Add(board.GetComponent<Board>().whiteCastle.Clone() as bool[]);
		blackCastleHistory.Add(board.GetComponent<Board>().blackCastle.Clone() as bool[]);

		++moveNumber;
	}
	/// <summary>
	/// Прогрузка выбранного хода истории
	/// </summary>
	/// <param name="num">Номер хода в истории</param>
	public void LoadPosition(int num, bool back) {
		// The turn follows moveNumber, which equals num in both callers; even gives white to move.
		if ((moveNumber % 2) == 1) {
			currentPlayer = 'b';
		}
		else {
			currentPlayer = 'w';
		}

		for (int i = 0; i < whitePlayer.Length; ++i) {
			whitePlayer[i] = null;
			blackPlayer[i] = null;
		}
		int w = 0, b = 0;

		for (int i = 0; i < 8; ++i) {
			for (int j = 0; j < 8; ++j) {
				GameObject obj = gameHistory[num][i, j];
				if (obj != null) {
					if (obj.name[0] == 'w') {
						whitePlayer[w++] = obj;
					}
					if (obj.name[0] == 'b') {
						blackPlayer[b++] = obj;
					}
					obj.SetActive(true);
					obj.transform.position = new Vector3(i + offset, j + offset, -1);
				}
			}
		}

		gameField = gameHistory[num].Clone() as GameObject[,];
		board.GetComponent<Board>().whiteCastle = whiteCastleHistory[num].Clone() as bool[];
		board.GetComponent<Board>().blackCastle = blackCastleHistory[num].Clone() as bool[];

		// FindGameObjectsWithTag returns only active objects, so this hides any shown piece
		// missing from the loaded snapshot.
		GameObject[] activePieces = GameObject.FindGameObjectsWithTag("Piece");
		for (int i = 0; i < activePieces.Length; ++i) {
			if (!OnGameField(activePieces[i])) {
				activePieces[i].SetActive(false);
			}
		}
		board.GetComponent<Board>().ResetCells();
	}
	/// <summary>
	/// Проверка на нахождение фигуры на игровом поле
	/// </summary>
	/// <param name="obj">Игровой объект</param>
	private bool OnGameField(GameObject obj) {
		int rows = 8, cols = 8;
		for (int i = 0; i < rows; ++i) {
			for (int j = 0; j < cols; ++j) {
				if (gameField[i, j] == obj) {
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Получить объект игрового поля по координатам
	/// </summary>
	/// <param name="x">Координата ячейки по х</param>
	/// <param name="y">Координата ячейки по у</param>
	/// <returns>Возвращает объект</returns>
	public GameObject GetCellState(int x, int y) {
		return gameField[x, y];
	}

	public void EmptyCell(int x, int y) {
		gameField[x, y] = null;
	}

	public void SetPosition(GameObject obj, int x, int y) {
		gameField[x, y] = obj;
	}

	public bool CheckCell(int x, int y) {
		// GetCellState, EmptyCell and SetPosition index gameField directly and throw outside 0..7,
		// so callers test with this first.
		if (x > 7 || y > 7 || x < 0 || y < 0) {
			return false;
		} else {
			return true;
		}
	}

	public void RemoveFromPlayer(GameObject obj) {
		for (int i = 0; i < whitePlayer.Length; ++i) {
			if (whitePlayer[i] == obj) {
				whitePlayer[i] = null;
			}
			if (blackPlayer[i] == obj) {
				blackPlayer[i] = null;
			}
		}
	}

	public void ReturnToPlayer(GameObject obj) {
		if (obj.name[0] == 'w') {
			int index = 0;
			bool add = true;
			// Leaves index at the last empty slot, and sets add to false when obj is already
			// listed, so no piece is listed twice.
			for (int i = 0; i < whitePlayer.Length; ++i) {
				if (whitePlayer[i] == null) {
					index = i;
				}
				if (whitePlayer[i] == obj) {
					add = false;
				}
			}
			if (add) {
				whitePlayer[index] = obj;
			}
		} else {
			int index = 0;
			bool add = true;
			for (int i = 0; i < blackPlayer.Length; ++i) {
				if (blackPlayer[i] == null) {
					index = i;
				}
				if (blackPlayer[i] == obj) {
					add = false;
				}
			}
			if (add) {
				blackPlayer[index] = obj;
			}
		}
	}

	// Debug
	public void DrawField(GameObject[,] field) {
		for (int i = 7; i > -1; --i) {
			string line = "";
			for (int j = 0; j < 8; ++j) {
				if (field[j, i] != null) {
					line = line + "|" + field[j, i].transform.name + "|";
				} else {
					line += "|#|";
				}
			}
			Debug.Log(line);
		}
	}
}
