/*
 * Runs the catalogue data objects against the one database that xUnit shares across the "db"
 * collection. Every row a test writes has a code that starts with "C9", so each filter finds only
 * that test's rows. Each test opens a scope from the shared Db. Items, categories and departments
 * go in and out through the instance Update/Get/Delete methods, then through the static list
 * methods: Get for pages, Find, Select and GetIndexes. Suppliers and item taxes are seeded with
 * raw SQL through Insert, then read back through their data objects. The list tests leave their
 * rows behind, so the counts are compared against a count taken first.
 */
using System;
using System.Data;
using System.Linq;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;
using MELDADEX.AR.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// The store catalogue: items, categories, departments, suppliers and item taxes, on rows of
	/// the tests' own (codes starting "C9").
	/// </summary>
	[Collection("db")]
	public class CatalogueTests
	{
		/// <summary>
		/// Injected by xUnit from DbCollection, so every test in the collection shares one
		/// database.
		/// </summary>
		readonly Db db;

		public CatalogueTests(Db db)
		{
			this.db = db;
		}

		/// <summary>
		/// MaxRecords is the page size for the paged list calls: max 2 gives PageSize 2. A max of 0
		/// lets Find return every match (three rows when there are three).
		/// </summary>
		static rrTableQuery Query(string table, int max, params rrFilterConditionSql[] filters)
		{
			return new rrTableQuery(table, "ID", "Code") { MaxRecords = max, SystFilters = filters };
		}

		/// <summary>
		/// The default operator is StartsWith; callers pass Contains or EndsWith where a test needs
		/// it.
		/// </summary>
		static rrFilterConditionSql Like(string field, object value, rrFilterComparisionOperator op = rrFilterComparisionOperator.StartsWith)
		{
			return new rrFilterConditionSql { Field = field, Value = value, Operator = op };
		}

		/// <summary>
		/// Saves a new record through doItem.Update. On return the record carries its new ID and
		/// RecState Unchanged. Quantity 2.5, Price 9.99 and HQID 4 are the values the round-trip
		/// test reads back.
		/// </summary>
		static dorItem AddItem(SqlDatabaseScope scope, string code, ItemTypeEnum type)
		{
			var item = new dorItem { ItemLookupCode = code, Description = "D " + code, ItemType = type, Quantity = 2.5m, Price = 9.99m, HQID = 4 };
			new doItem().Update(scope, new doaItem(item));
			return item;
		}

		int Insert(string table, string sql, params object[] values)
		{
			return Convert.ToInt32(db.Scalar(sql + "; SELECT ID FROM " + table + " WHERE ID = SCOPE_IDENTITY()", values));
		}

		[Fact]
		public void ItemIsInsertedReadModifiedAndDeleted()
		{
			using (var scope = db.Scope())
			{
				var items = new doItem();
				// Rows from other tests share the table, so the asserts compare with this count
				// plus or minus one, never with an absolute number.
				int before = doItem.Count(scope);
				var item = AddItem(scope, "C9-ITEM", ItemTypeEnum.Kit);
				Assert.Equal(before + 1, doItem.Count(scope));
				Assert.Equal(DataRecState.Unchanged, item.RecState);

				dorItem read = items.Get(scope, item.ID);
				// ItemTypeList is text derived from ItemType: "K" for Kit. Inactive reads back
				// false because AddItem never set it.
				Assert.Equal(("K", ItemTypeEnum.Kit, "C9-ITEM", "D C9-ITEM", 2.5m, 9.99m, 4, false),
					(read.ItemTypeList, read.ItemType, read.ItemLookupCode, read.Description, read.Quantity, read.Price, read.HQID, read.Inactive));

				read.Description = "Changed";
				read.Inactive = true;
				// Update writes only records whose RecState says so. Without this line, the change
				// would be skipped, as the last test in this file shows.
				read.RecState = DataRecState.Modified;
				items.Update(scope, new doaItem(read));
				read = items.Get(scope, item.ID);
				// HQID stays 4, so the update keeps the columns it was not asked to change.
				Assert.Equal(("Changed", true, 4), (read.Description, read.Inactive, read.HQID));
				Assert.Equal(before + 1, doItem.Count(scope));

				items.Delete(scope, read);
				// Get returns null rather than throwing once the row is gone.
				Assert.Null(items.Get(scope, item.ID));
				Assert.Equal(before, doItem.Count(scope));
			}
		}

		[Fact]
		public void ItemListPagesFindsSelectsAndIndexes()
		{
			using (var scope = db.Scope())
			{
				// The third item uses (ItemTypeEnum)2, which this test expects to have empty list
				// text.
				int[] ids = new[] { AddItem(scope, "C9L-A1", ItemTypeEnum.Serialized), AddItem(scope, "C9L-A2", ItemTypeEnum.GiftCard), AddItem(scope, "C9L-B3", (ItemTypeEnum)2) }.Select(i => i.ID).ToArray();

				// Three rows match with page size 2, so there are 2 pages. Page "2" holds only the
				// third row. The third argument is a record ID, 0 here, and the fourth is the page
				// number as a string.
				var page = doItemList.Get(scope, Query("Item", 2, Like("ItemLookupCode", "C9L-")), 0, "2");
				Assert.Equal(new[] { ids[2] }, page.Records.Select(r => r.ID));
				Assert.Equal((2, 2), (page.Pages, page.PageSize));

				// Contains "L-A" matches C9L-A1 and C9L-A2 but not C9L-B3.
				var found = doItemList.Find(scope, Query("Item", 0, Like("ItemLookupCode", "L-A", rrFilterComparisionOperator.Contains)));
				Assert.Equal(new[] { "C9L-A1", "C9L-A2" }, found.Records.Select(r => r.ItemLookupCode));

				// The condition is raw SQL on the list's alias A with a named parameter. The array
				// comes back in insertion order, so selected[2] is the third item.
				var selected = doItemList.Select(scope, Query("Item", 0), "A.ItemLookupCode LIKE @code", new SqlParamValue("@code", "C9L-%"));
				Assert.Equal(new[] { "S/N", "G", "" }, selected.Select(r => r.ItemTypeList));
				Assert.Equal((ItemTypeEnum)2, selected[2].ItemType);
				// GetIndexes returns only the IDs for the same condition, here in the same order
				// as the rows were added.
				Assert.Equal(ids, doItemList.GetIndexes(scope, Query("Item", 0), "A.ItemLookupCode LIKE @code", new SqlParamValue("@code", "C9L-%")));
			}
		}

		[Fact]
		public void CategoryIsInsertedReadModifiedAndDeleted()
		{
			using (var scope = db.Scope())
			{
				var categories = new doCategory();
				int before = doCategory.Count(scope);
				var category = new dorCategory { HQID = 3, DepartmentID = 7, Name = "Shoes", Code = "C9-CAT" };
				categories.Update(scope, new doaCategory(category));
				Assert.Equal(before + 1, doCategory.Count(scope));

				dorCategory read = categories.Get(scope, category.ID);
				Assert.Equal((3, 7, "Shoes", "C9-CAT"), (read.HQID, read.DepartmentID, read.Name, read.Code));
				read.Name = "Boots";
				read.DepartmentID = 8;
				read.RecState = DataRecState.Modified;
				categories.Update(scope, new doaCategory(read));
				read = categories.Get(scope, category.ID);
				Assert.Equal((8, "Boots"), (read.DepartmentID, read.Name));

				categories.Delete(scope, read);
				Assert.Null(categories.Get(scope, category.ID));
				Assert.Equal(before, doCategory.Count(scope));
			}
		}

		[Fact]
		public void CategoryListPagesFindsSelectsAndIndexes()
		{
			using (var scope = db.Scope())
			{
				int[] ids = new[] { "C9C-1", "C9C-2", "C9C-3" }.Select(code =>
				{
					var category = new dorCategory { Name = "N " + code, Code = code, DepartmentID = 9 };
					new doCategory().Update(scope, new doaCategory(category));
					return category.ID;
				}).ToArray();

				// Passing ids[2] with a null page asks for the page that holds that record. With 2
				// rows a page, the third row is alone on page 2.
				var page = doCategoryList.Get(scope, Query("Category", 2, Like("Code", "C9C-")), ids[2], null);
				Assert.Equal(new[] { ids[2] }, page.Records.Select(r => r.ID));
				Assert.Equal((2, 2), (page.Pages, page.PageSize));
				// All filters must hold at once. The test expects the field named "Other" not to
				// stop the search. The EndsWith filter narrows the three names to the one ending
				// "-2".
				var found = doCategoryList.Find(scope, Query("Category", 0, Like("Code", "C9C-"), Like("DepartmentID", 9), Like("Other", "x"), Like("Name", "-2", rrFilterComparisionOperator.EndsWith), Like("Name", "N C9C")));
				Assert.Equal(new[] { "C9C-2" }, found.Records.Select(r => r.Code));
				var selected = doCategoryList.Select(scope, Query("Category", 0), "A.Code LIKE @code", new SqlParamValue("@code", "C9C-%"));
				Assert.Equal(new[] { "N C9C-1", "N C9C-2", "N C9C-3" }, selected.Select(r => r.Name));
				Assert.Equal(ids, doCategoryList.GetIndexes(scope, Query("Category", 0), "A.Code LIKE @code", new SqlParamValue("@code", "C9C-%")));
			}
		}

		[Fact]
		public void DepartmentIsInsertedReadModifiedAndDeleted()
		{
			using (var scope = db.Scope())
			{
				var departments = new doDepartment();
				int before = doDepartment.Count(scope);
				var department = new dorDepartment { HQID = 5, Name = "Garden", Code = "C9-DEP" };
				departments.Update(scope, new doaDepartment(department));
				Assert.Equal(before + 1, doDepartment.Count(scope));

				dorDepartment read = departments.Get(scope, department.ID);
				Assert.Equal((5, "Garden", "C9-DEP"), (read.HQID, read.Name, read.Code));
				read.Name = "Yard";
				read.RecState = DataRecState.Modified;
				departments.Update(scope, new doaDepartment(read));
				Assert.Equal("Yard", departments.Get(scope, department.ID).Name);

				departments.Delete(scope, read);
				Assert.Null(departments.Get(scope, department.ID));
				Assert.Equal(before, doDepartment.Count(scope));
			}
		}

		[Fact]
		public void DepartmentListPagesFindsSelectsAndIndexes()
		{
			using (var scope = db.Scope())
			{
				int[] ids = new[] { "C9D-1", "C9D-2", "C9D-3" }.Select(code =>
				{
					var department = new dorDepartment { Name = "N " + code, Code = code };
					new doDepartment().Update(scope, new doaDepartment(department));
					return department.ID;
				}).ToArray();

				// Record ID 0 and a null page give the first page, which holds the first two
				// departments in insertion order.
				var page = doDepartmentList.Get(scope, Query("Department", 2, Like("Code", "C9D-")), 0, null);
				Assert.Equal(ids.Take(2), page.Records.Select(r => r.ID));
				Assert.Equal((2, 2), (page.Pages, page.PageSize));
				// Two filters on Name combine: "N C9D" as a prefix and "-3" as a suffix leave only
				// C9D-3.
				var found = doDepartmentList.Find(scope, Query("Department", 0, Like("Name", "-3", rrFilterComparisionOperator.EndsWith), Like("Name", "N C9D")));
				Assert.Equal(new[] { "C9D-3" }, found.Records.Select(r => r.Code));
				var selected = doDepartmentList.Select(scope, Query("Department", 0), "A.Code LIKE @code", new SqlParamValue("@code", "C9D-%"));
				Assert.Equal(new[] { "N C9D-1", "N C9D-2", "N C9D-3" }, selected.Select(r => r.Name));
				Assert.Equal(ids, doDepartmentList.GetIndexes(scope, Query("Department", 0), "A.Code LIKE @code", new SqlParamValue("@code", "C9D-%")));
			}
		}

		[Fact]
		public void SupplierPagesListsAndGets()
		{
			// Inserted with raw SQL outside any scope. Each call returns the new row's identity,
			// so ids follows the code order.
			int[] ids = new[] { "C9S-1", "C9S-2", "C9S-3" }.Select(code =>
				Insert("Supplier", "INSERT INTO Supplier (Code, SupplierName, ContactName, City, EmailAddress, CurrencyID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
					code, "Name " + code, "Ann", "Oslo", code + "@x.test", 2)).ToArray();
			using (var scope = db.Scope())
			{
				// Paging works here as in the list classes: 3 rows, 2 a page, page "2" returns
				// only C9S-3.
				var page = doSupplier.Select(scope, Query("Supplier", 2, Like("Code", "C9S-")), 0, "2");
				Assert.Equal(new[] { "C9S-3" }, page.Records.Select(r => r.Code));
				Assert.Equal((2, 2), (page.Pages, page.PageSize));

				var suppliers = new doSupplier();
				// With max 0 the whole filtered set comes back, so all three IDs return in order.
				Assert.Equal(ids, suppliers.GetList(scope, Query("Supplier", 0, Like("Code", "C9S-")), 0, null).Records.Select(r => r.ID));
				// A null query with a record ID returns just that record.
				Assert.Equal(new[] { ids[1] }, suppliers.GetList(scope, null, ids[1], null).Records.Select(r => r.ID));

				dorSupplier read = suppliers.Get(scope, ids[0]);
				// SupplierName reads back as Name and ContactName as Contact; City and
				// EmailAddress land in Address. Zip was never inserted and reads back as an empty
				// string, not null.
				Assert.Equal(("C9S-1", "Name C9S-1", "Ann", 2, "Oslo", "C9S-1@x.test", ""),
					(read.Code, read.Name, read.Contact, read.CurrencyID, read.Address.City, read.Address.EMail, read.Address.Zip));
				// An unknown ID gives null.
				Assert.Null(suppliers.Get(scope, -1));
			}
		}

		[Fact]
		public void ItemTaxSelectsListsAndGets()
		{
			int id = Insert("ItemTax", "INSERT INTO ItemTax (Code, Description, HQID) VALUES (@p0, @p1, @p2)", "C9T", "Sales tax", 6);
			using (var scope = db.Scope())
			{
				var all = doItemTax.Select(scope, null, 0, null).Records;
				// A null query with ID 0 lists every tax row, so Contains picks out the seeded
				// one. TimeStamp comes back as 8 bytes.
				Assert.Contains(all, r => r.ID == id && r.Code == "C9T" && r.Description == "Sales tax" && r.HQID == 6 && r.TimeStamp.Length == 8);
				// Giving the seeded ID narrows the result to exactly that row.
				Assert.Single(doItemTax.Select(scope, null, id, null).Records);

				var taxes = new doItemTax();
				// The instance GetList behaves like the static Select: one ID in gives one record
				// out.
				var one = taxes.GetList(scope, null, id, null).Records.Single();
				Assert.Equal((id, "C9T", "Sales tax"), (one.ID, one.Code, one.Description));
				Assert.Contains(taxes.GetList(scope, null, 0, null).Records, r => r.ID == id);
				Assert.Equal((id, "C9T", "Sales tax"), (taxes.Get(scope, id).ID, taxes.Get(scope, id).Code, taxes.Get(scope, id).Description));
				Assert.Null(taxes.Get(scope, -1));
			}
		}

		[Fact]
		public void UpdateWritesOnlyNewAndModifiedAndFailsOnVanishedRows()
		{
			using (var scope = db.Scope())
			{
				var items = new doItem();
				// AddItem leaves the record Unchanged, so the edited Description is not written
				// and the stored text stays "D C9-GONE".
				var item = AddItem(scope, "C9-GONE", ItemTypeEnum.Standard);
				item.Description = "Unsaved";
				items.Update(scope, new doaItem(item));
				Assert.Equal("D C9-GONE", items.Get(scope, item.ID).Description);
				items.Delete(scope, item);
				// Once the row is deleted, both a Modified update and a second delete must fail
				// with DBConcurrencyException rather than pass silently.
				item.RecState = DataRecState.Modified;
				Assert.Throws<DBConcurrencyException>(() => items.Update(scope, new doaItem(item)));
				Assert.Throws<DBConcurrencyException>(() => items.Delete(scope, item));

				var categories = new doCategory();
				// NewModified is treated as an insert and assigns the ID that Get then uses.
				var category = new dorCategory { Code = "C9-GONE", RecState = DataRecState.NewModified };
				categories.Update(scope, new doaCategory(category));
				Assert.Equal("C9-GONE", categories.Get(scope, category.ID).Code);
				categories.Delete(scope, category);
				category.RecState = DataRecState.Modified;
				Assert.Throws<DBConcurrencyException>(() => categories.Update(scope, new doaCategory(category)));

				var departments = new doDepartment();
				int before = doDepartment.Count(scope);
				// A Deleted record that was never saved writes nothing, and the count stays the
				// same.
				departments.Update(scope, new doaDepartment(new dorDepartment { Code = "C9-NONE", RecState = DataRecState.Deleted }));
				Assert.Equal(before, doDepartment.Count(scope));
				// A Modified record whose ID matches no row, here -1, must throw.
				Assert.Throws<DBConcurrencyException>(() => departments.Update(scope, new doaDepartment(new dorDepartment { ID = -1, RecState = DataRecState.Modified })));
			}
		}

		[Fact]
		public void ListsCapSortAndRefusePagesTheyCannotBuild()
		{
			using (var scope = db.Scope())
			{
				foreach (string code in new[] { "C9P-1", "C9P-2", "C9P-3" })
					AddItem(scope, code, ItemTypeEnum.Standard);
				var query = Query("Item", 2, Like("ItemLookupCode", "C9P-"));
				// Descending sort on ItemLookupCode with MaxRecords 2 gives the top two codes,
				// C9P-3 then C9P-2.
				query.SortOrder = new[] { new rrSortOrder { Field = "ItemLookupCode", Descending = true } };
				Assert.Equal(new[] { "C9P-3", "C9P-2" }, doItemList.Find(scope, query).Records.Select(r => r.ItemLookupCode));
				Assert.Equal(3, doItemList.Find(scope, Query("Item", 0, Like("ItemLookupCode", "C9P-"))).Records.Length);
				// Two filters on the same field both apply: the "-3" suffix and the "C9P-" prefix.
				Assert.Equal(new[] { "C9P-3" }, doItemList.Find(scope, Query("Item", 0, Like("ItemLookupCode", "-3", rrFilterComparisionOperator.EndsWith),
					Like("ItemLookupCode", "C9P-"))).Records.Select(r => r.ItemLookupCode));

				// A page string that does not parse gives null. A negative record ID gives null.
				// An ID that matches no row, such as int.MaxValue, gives null.
				Assert.Null(doItemList.Get(scope, query, 0, "x"));
				Assert.Null(doItemList.Get(scope, query, -5, "0"));
				Assert.Null(doCategoryList.Get(scope, Query("Category", 2), int.MaxValue, null));
				// Page "1" of three rows at two a page still reports 2 pages.
				Assert.Equal(2, doItemList.Get(scope, query, 0, "1").Pages);
			}
		}
	}
}
