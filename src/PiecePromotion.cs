/*
 * Runs pawn promotion as a coroutine: it pauses the game, shows this panel, waits for one of four
 * buttons, then swaps the pawn at (x, y) for the chosen piece of colour c. Afterwards it resumes
 * play and runs the checkmate check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PiecePromotion : MonoBehaviour
{
    public GameObject game, board, pieceManger;

    public Button queenButton, rookButton, bishopButton, knightButton;

    private Game gs;
    private Board bs;
    private PieceManager pms;

    public IEnumerator Dialog(string c, int x, int y)
    {
        gs = game.GetComponent<Game>();
        bs = board.GetComponent<Board>();
        pms = pieceManger.GetComponent<PieceManager>();
        gs.pause = true;
        this.gameObject.SetActive(true);
        bs.ResetCells();

        string type = "";

        WaitForUIButtons waitForButton = new WaitForUIButtons(new Button[] { queenButton, rookButton, bishopButton, knightButton });
        // After the yielded wait finishes, PressedButton is compared against each of the four
        // buttons to pick the type code.
        yield return waitForButton.Reset();
        if (waitForButton.PressedButton == queenButton)
        {
            type = "q";
        }
        if (waitForButton.PressedButton == rookButton)
        {
            type = "r";
        }
        if (waitForButton.PressedButton == bishopButton)
        {
            type = "b";
        }
        if (waitForButton.PressedButton == knightButton)
        {
            type = "kn";
        }

        // The pawn is taken off its cell and out of its player's pieces and hidden before its
        // replacement is created on the same cell.
        GameObject pawn = gs.GetCellState(x, y);
        gs.EmptyCell(x, y);
        gs.RemoveFromPlayer(pawn);
        pawn.SetActive(false);

        GameObject piece = pms.CreatePiece(type, c, x, y);

        gs.SetPosition(piece, x, y);
        gs.ReturnToPlayer(piece);
        // Both the live field and the history snapshot for the latest move, index moveNumber - 1,
        // now point at the new piece, so that snapshot no longer holds the removed pawn.
        gs.gameField[x, y] = gs.gameHistory[gs.moveNumber - 1][x, y] = piece;

        // The pause is lifted and the panel hidden before the checkmate check runs.
        gs.pause = false;
        this.gameObject.SetActive(false);
        bs.CheckForCheckmate();
        bs.ResetCells();
    }
}
