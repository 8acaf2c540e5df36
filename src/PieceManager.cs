/*
 * Spawns chess piece sprites on an 8 by 8 grid centred on the origin. SetupPieces builds the
 * standard starting position by calling CreatePiece once per piece, storing each new object both
 * in the board matrix, indexed [x, y], and in the owning player's array. CreatePiece turns a type
 * code and grid cell into a world position, parents the object to this manager, names it and tints
 * it by player.
 */
using UnityEngine;

public class PieceManager : MonoBehaviour
{
    // Player color definitions
    public Vector4 white = new Vector4(255, 255, 255, 1);
    public Vector4 black = new Vector4(0, 0, 0, 1);

    // Piece components
    public GameObject pawn;
    public GameObject rook;
    public GameObject bishop;
    public GameObject knight;
    public GameObject queen;
    public GameObject king;

    // Helper functions for calculating piece position
    float GetBoardX(int x)
    {
        return x - 3.5f;
    }
    float GetBoardY(int y)
    {
        return y - 3.5f;
    }


    /// <summary>
    /// Any code other than "w" gives the black colour; white (255, 255, 255, 1) becomes Color(1, 1,
    /// 1, 1).
    /// </summary>
    Color GetColor(string c)
    {
        if (c == "w")
            return new Color(white[0] / 255, white[1] / 255, white[2] / 255, white[3]);
        return new Color(black[0] / 255, black[1] / 255, black[2] / 255, black[3]);
    }

    /// <summary>
    /// White fills rows 0 and 1 and black rows 6 and 7. Each player array receives 16 pieces in
    /// this order: king at index 0, pawns 1 to 8, rooks 9 and 10, knights 11 and 12, bishops 13 and
    /// 14, queen 15. Both arrays therefore need at least 16 slots and mtx at least 8 by 8.
    /// </summary>
    public void SetupPieces(GameObject[,] mtx, GameObject[] wp, GameObject[] bp)
    {
        int wCount = 0, bCount = 0;

        // KINGS
        // Set white king
        mtx[4, 0] = wp[wCount++] = CreatePiece("k", "w", 4, 0);
        // Set black king
        mtx[4, 7] = bp[bCount++] = CreatePiece("k", "b", 4, 7);

        // PAWNS
        for (int i = 0; i < 8; i++)
        {   // Set white pawns
            mtx[i, 1] = wp[wCount++] = CreatePiece("p", "w", i, 1);
            // Set black pawns
            mtx[i, 6] = bp[bCount++] = CreatePiece("p", "b", i, 6);
        }

        // WHITE ROOKS
        mtx[0, 0] = wp[wCount++] = CreatePiece("r", "w", 0, 0);
        mtx[7, 0] = wp[wCount++] = CreatePiece("r", "w", 7, 0);
        // BLACK ROOKS
        mtx[0, 7] = bp[bCount++] = CreatePiece("r", "b", 0, 7);
        mtx[7, 7] = bp[bCount++] = CreatePiece("r", "b", 7, 7);

        // WHITE KNIGHTS
        mtx[1, 0] = wp[wCount++] = CreatePiece("kn", "w", 1, 0);
        mtx[6, 0] = wp[wCount++] = CreatePiece("kn", "w", 6, 0);
        // BLACK KNIGHTS
        mtx[1, 7] = bp[bCount++] = CreatePiece("kn", "b", 1, 7);
        mtx[6, 7] = bp[bCount++] = CreatePiece("kn", "b", 6, 7);

        // WHITE BISHOPS
        mtx[2, 0] = wp[wCount++] = CreatePiece("b", "w", 2, 0);
        mtx[5, 0] = wp[wCount++] = CreatePiece("b", "w", 5, 0);
        // BLACK BISHOPS
        mtx[2, 7] = bp[bCount++] = CreatePiece("b", "b", 2, 7);
        mtx[5, 7] = bp[bCount++] = CreatePiece("b", "b", 5, 7);

        // QUEENS
        mtx[3, 0] = wp[wCount++] = CreatePiece("q", "w", 3, 0);
        mtx[3, 7] = bp[bCount++] = CreatePiece("q", "b", 3, 7);
    }

    /// <summary>
    /// type must be "p", "r", "b", "kn", "q" or "k". Knights use "kn" because "k" is the king. Any
    /// other code leaves temp null, and setting its parent then throws.
    /// </summary>
    public GameObject CreatePiece(string type, string c, int x, int y)
    {
        GameObject temp = null;
        switch (type)
        {
            case "p":
                temp = Instantiate(pawn, new Vector3(GetBoardX(x), GetBoardY(y), -1), Quaternion.identity);
                break;

            case "r":
                temp = Instantiate(rook, new Vector3(GetBoardX(x), GetBoardY(y), -1), Quaternion.identity);
                break;

            case "b":
                temp = Instantiate(bishop, new Vector3(GetBoardX(x), GetBoardY(y), -1), Quaternion.identity);
                break;

            case "kn":
                temp = Instantiate(knight, new Vector3(GetBoardX(x), GetBoardY(y), -1), Quaternion.identity);
                break;

            case "q":
                temp = Instantiate(queen, new Vector3(GetBoardX(x), GetBoardY(y), -1), Quaternion.identity);
                break;

            case "k":
                temp = Instantiate(king, new Vector3(GetBoardX(x), GetBoardY(y), -1), Quaternion.identity);
                break;
        }
        // Parenting groups every spawned piece under this manager's object.
        temp.transform.parent = transform;
        // Names join the colour and type code, for example "w_kn" for a white knight.
        temp.name = c + "_" + type;
        if (c == "w")
            temp.GetComponent<SpriteRenderer>().color = GetColor("w");
        else
            temp.GetComponent<SpriteRenderer>().color = GetColor("b");

        return temp;
    }
}
