# Writes the blank placeholder bundles the patch lists name (CDN_Resources/BundleMap.txt and the Bundle job's
# files) as the engine stand-in reads asset bundles: zip archives of named assets.
import io, json, os, sys, zipfile, zlib
root = sys.argv[1]
def zipped(entries):
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, 'w', zipfile.ZIP_STORED) as z:
        for name, data in entries:
            z.writestr(zipfile.ZipInfo(name, (1980, 1, 1, 0, 0, 0)), data)
    return buf.getvalue()
# the skins the jobs load by path under SKIN/: the file is the path with '/' as '_', the asset its last part
skins = ["cha_knight", "cos_knight_01", "cos_knight_02", "mon_slime", "NPC/npc_bread", "NPC/npc_gypsi_girl", "NPC/npc_gypsi_porter", "NPC/npc_pandora", "NPC/npc_rune", "NPC/npc_shop",
         "NPC/npc_sisroom", "NPC/npc_weapon", "NPC/SC@sis_dog", "NPC/sis_dog", "NPC/sis_spring", "NPC/sis_summer",
         "NPC/texture_npc_shop", "NPC/texture_npc_woodendummy"]
# the images the jobs load by name under Etc/ (the illustration's picture frame, the quiz's background, the portrait popups' light)
etc = ["ui_ingame_picture_frame_01", "ui_ingame_picture_frame_02", "ui_bgimage_macro_01", "ui_pop_bg_light_01"]
# the images the jobs load by name under Dungeon/ (the arena entrance's banners, the dungeons' doors from their sheets)
dungeon = ["vsai", "vsplayer", "smash", "dungeon_1_open", "dungeon_1_close", "secret_1_open", "secret_1_close"]
collections = ["BOWcollection", "GUNcollection", "HAMMERcollection", "ORBcollection", "STAFFcolldection", "SWORDcolldection"]
# bundle type -> bundle name -> {file in Download/<type>/: its bytes (itself a bundle of one asset)}
bundles = {
    "SKIN": {"SKIN_unit": {s.replace("/", "_"): zipped([(s.split("/")[-1] + ".png", b"")]) for s in skins}},
    "SPCollection": {"SPCollection_weapon": {c + "_" + c: zipped([(c + ".prefab", b"tk2dSpriteCollectionData\n")]) for c in collections}},
    "Etc": {"Etc_ui": {e: zipped([(e + ".png", b"")]) for e in etc}},
    "Dungeon": {"Dungeon_ui": {d: zipped([(d + ".png", b"")]) for d in dungeon}},
}
os.makedirs(os.path.join(root, "CDN_Resources"), exist_ok=True)
bundle_map, bundle_list = {}, []
for btype, named in bundles.items():
    for bname, files in named.items():
        inner = zipped([(f + ".bytes", data) for f, data in files.items()])
        bundle_map.setdefault(btype, {})[bname] = dict({"bundle.size": len(inner)}, **{f: len(d) for f, d in files.items()})
        with open(os.path.join(root, "CDN_Resources", bname + ".txt"), "wb") as out:
            out.write(zipped([(bname + ".bytes", inner)]))
        bundle_list.append("CDN_Resources/%s.txt" % bname)
# bundles written by hand as text (sections "--- <asset name>", as the engine stand-in reads them): listed as they are
for btype, bname in [("Cutscene", "Cutscene_01")]:
    text = open(os.path.join(root, "CDN_Resources", bname + ".txt"), "rb").read()
    sizes = {"bundle.size": len(text)}
    for part in (b"\n" + text).split(b"\n--- ")[1:]:
        head, _, body = part.partition(b"\n")
        sizes[head.decode().strip()] = len(body)
    bundle_map.setdefault(btype, {})[bname] = sizes
    bundle_list.append("CDN_Resources/%s.txt" % bname)
with open(os.path.join(root, "CDN_Resources", "BundleMap.txt"), "wb") as out:
    out.write(zipped([("BundleMap.txt", json.dumps(bundle_map, indent=1, sort_keys=True).encode())]))
# a list's line: the file, its bundle kind and the CRC-32 of its bytes (a cached copy of another CRC is fetched again)
def listed(path):
    return "%s\tUnity\t%08x" % (path, zlib.crc32(open(os.path.join(root, path), "rb").read()) & 0xffffffff)
with open(os.path.join(root, "Bundle.mul"), "w") as out: out.write("\n".join(listed(p) for p in bundle_list) + "\n")
with open(os.path.join(root, "BundleMap.mul"), "w") as out: out.write(listed("CDN_Resources/BundleMap.txt") + "\n")
