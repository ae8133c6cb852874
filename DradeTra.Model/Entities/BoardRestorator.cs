/*
 * Remembers which peripheral each board slot was paired with and pairs it again when that
 * peripheral reappears. Whenever a slot's Peripheral property changes, its id, or null, is written
 * to the barrel under the slot's position. When the central reports inserted peripherals, each
 * unpaired slot reads its stored id and pairs with the inserted peripheral that has it.
 */
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace DradeTra.Model.Entities
{
    internal sealed class BoardRestorator
    {
        private readonly BoardBarrel barrel;
        private readonly IReadOnlyList<BoardItem> boards;
        private readonly IPeripheralCentral central;

        public BoardRestorator(IReadOnlyList<BoardItem> boards, IPeripheralCentral central, BoardBarrel barrel)
        {
            this.barrel = barrel;
            this.boards = boards;
            this.central = central;

            central.PeripheralsChanged += Central_PeripheralsChanged;

            // Subscriptions happen once here, so only slots already in boards are saved and
            // restored.
            boards.ForEach(x => x.PropertyChanged += Board_PropertyChanged);
        }

        private void Central_PeripheralsChanged(object sender, PeripheralsEventArgs e)
        {
            // Only unpaired slots are considered, so an inserted peripheral does not displace one
            // already paired.
            boards.Where(x => x.Peripheral == null).ForEach(async x =>
            {
                var id = barrel.ReadPeripheralId(x.Position);
                // A slot pairs only when an inserted peripheral's Id equals the id stored for its
                // position; with no match it stays unpaired.
                var insertedPeripheral = e.Inserted.FirstOrDefault(p => p.Id == id);

                if (insertedPeripheral != null)
                {
                    var boardPeripheral = insertedPeripheral as IBoardPeripheral;

                    await x.PairPeripheralAsync(boardPeripheral);
                }
            });
        }

        private void Board_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BoardItem.Peripheral))
            {
                var board = sender as BoardItem;

                // When a slot is unpaired its Peripheral is null, so null is written for that
                // position.
                barrel.WritePeripheralId(board.Peripheral?.Id, board.Position);
            }
        }
    }
}
