/*
 * Generates a maze on a grid of cells and prints it to the console. It starts with every wall
 * closed and does a recursive depth-first walk from (0,0), using a Random with a fixed seed, which
 * gives the same layout on every call. After printing, it opens a further 30% of the still-closed
 * walls, which creates loops. Each cell stores only its right and bottom openings; setOpen and
 * getOpen map left and up onto the neighbour's right and bottom flags.
 */
using System;

public unsafe class LevelGeneratorSystem {
    /// <summary>
    /// Grid of cells in unmanaged memory, replaced on each generate call.
    /// </summary>
    private UnManagedArray2D<Cell> map;

    public int width => map.width;
    public int height => map.height;

    public void generate(int width, int height) {
        map = new UnManagedArray2D<Cell>(width, height);
        // Zeroing makes every cell unvisited with both its walls closed before carving.
        map.zeroMemory();

        // The fixed seed makes the carve and the extra openings repeat exactly from one call to
        // the next.
        System.Random random = new System.Random(12345);

        // Recursive backtracker: every cell is reached exactly once, so the first pass forms a
        // tree with a single path between any two cells, and recursion depth can grow to one frame
        // per cell.
        void carve(int x, int y) {
            // mark as visited
            map.get(x, y)->visited = true;

            // shuffle new order
            Direction[] directions = {Direction.Up, Direction.Down, Direction.Left, Direction.Right};
            SUtil.shuffle(directions, random);

            foreach (var d in directions) {
                // pick direction
                int newX = x,
                    newY = y;
                switch (d) {
                    case Direction.Up:
                        newY--;
                        break;
                    case Direction.Down:
                        newY++;
                        break;
                    case Direction.Right:
                        newX++;
                        break;
                    case Direction.Left:
                        newX--;
                        break;
                }

                // Opening only toward unvisited cells is what keeps the first pass free of loops.
                if (map.isPointValid(newX, newY) && !map.get(newX, newY)->visited) {
                    // The wall is opened from the current cell's side; for Up and Left, setOpen
                    // writes the flag on the neighbour instead.
                    setOpen(x, y, d, true);
                    carve(newX, newY);
                }
            }
        }

        carve(0, 0);

        draw();
        
        // make extra stuff
        int totalPathsRemaining = 0;
        // Cells in the last row and column are left out, so only walls between two real cells are
        // counted; in a 10×10 grid that is 81 cells with two walls each, at most 162.
        for (int y = 0; y < map.height - 1; y++) {
            for (int x = 0; x < map.width - 1; x++) {
                var cell = map.get(x, y);
                if (!cell->openBottom) totalPathsRemaining++;
                if (!cell->openRight) totalPathsRemaining++;
            }
        }

        // Truncated toward zero: 57 closed walls give 17 to open.
        int toRemove = (int) (totalPathsRemaining * 0.3f);
        
        for (int i = 0; i < toRemove; i++) {
            // Retries until it lands on a closed wall; it ends because fewer walls are opened than
            // were counted as closed in this same range.
            while (true) {
                // Next's upper bound is exclusive, so x and y stay within 0..width-2 and
                // 0..height-2, matching the counted range, and the right and bottom neighbours
                // always exist.
                int x = random.Next(map.width - 1), y = random.Next(map.height - 1);
                bool dir = random.Next(2) == 0;
                var cell = map.get(x, y);
                if (dir) {
                    if (cell->openRight) continue;
                    cell->openRight = true;
                } else {
                    if (cell->openBottom) continue;
                    cell->openBottom = true;
                }

                break;
            }
        }
    }

    /// <summary>
    /// Right and Down write this cell's own flag without checking whether the neighbour is inside
    /// the grid; Left and Up throw when the neighbour cell is outside it.
    /// </summary>
    private void setOpen(int x, int y, Direction direction, bool value) {
        switch (direction) {
            case Direction.Right:
                map.get(x, y)->openRight = value;
                break;
            case Direction.Down:
                map.get(x, y)->openBottom = value;
                break;
            case Direction.Left:
                if (!map.isPointValid(x-1, y)) throw new Exception();
                map.get(x - 1, y)->openRight = value;
                break;
            case Direction.Up:
                if (!map.isPointValid(x, y-1)) throw new Exception();
                map.get(x, y - 1)->openBottom = value;
                break;
        }
    }

    /// <summary>
    /// Prints two text rows per grid row: the first shows each cell followed by its right wall, the
    /// second its bottom wall followed by a '#' corner.
    /// </summary>
    public void draw() {
        for (int y = 0; y < map.height; y++) {
            for (int x = 0; x < map.width; x++) {
                Console.Write(' ');
                Console.Write(map.get(x, y)->openRight ? ' ' : '#');
            }
            
            Console.WriteLine();

            for (int x = 0; x < map.width; x++) {
                Console.Write(map.get(x, y)->openBottom ? ' ' : '#');
                Console.Write('#');
            }

            Console.WriteLine();
        }
        Console.WriteLine();
    }
    
    /// <summary>
    /// Reading mirrors setOpen, except that a Left or Up neighbour outside the grid reads as closed
    /// instead of throwing; Direction.All and unknown values throw.
    /// </summary>
    public bool getOpen(int x, int y, Direction direction) {
        switch (direction) {
            case Direction.Right:
                return map.get(x, y)->openRight;
            case Direction.Down:
                return map.get(x, y)->openBottom;
            case Direction.Left:
                if (!map.isPointValid(x - 1, y)) return false;
                return map.get(x - 1, y)->openRight;
            case Direction.Up:
                if (!map.isPointValid(x, y - 1)) return false;
                return map.get(x, y - 1)->openBottom;
            case Direction.All:
            default:
                throw new Exception();
        }
    }
}
