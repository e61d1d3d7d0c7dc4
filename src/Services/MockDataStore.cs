/*
 * An in-memory IDataStore of Item. The list lives only in this instance, and every method returns
 * a task that is already complete.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelteRex.Models;

namespace TelteRex.Services
{
    /// <summary>
    /// Keeps items in memory for as long as the app runs.
    /// </summary>
    public class MockDataStore : IDataStore<Item>
    {
        readonly List<Item> items = new List<Item>();

        public async Task<bool> AddItemAsync(Item item)
        {
            // The Id is not checked, so duplicates can be added.
            items.Add(item);
            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Item item)
        {
            // With duplicate ids only the first match is replaced. An unknown id gives false and
            // adds nothing.
            var oldItem = items.FirstOrDefault(arg => arg.Id == item.Id);
            if (oldItem == null)
                return await Task.FromResult(false);

            items[items.IndexOf(oldItem)] = item;
            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            // Removes every item with this id; true when at least one was removed.
            var removed = items.RemoveAll(arg => arg.Id == id) > 0;
            return await Task.FromResult(removed);
        }

        public async Task<Item> GetItemAsync(string id)
        {
            return await Task.FromResult(items.FirstOrDefault(s => s.Id == id));
        }

        public async Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            // Returns a copy, so later changes to the store leave a result already handed out as
            // it was.
            return await Task.FromResult(items.ToList());
        }
    }
}
