# Writes the profile projects of Profiles/ (UML_Standard_Profile.garvelio, SysML_Profile.garvelio): the built-in
# primitive types under the fixed ids of 001 SchemaExtends.GetTypeValueByName / GetMetaDataType. Not part of the
# build; run by hand after a change:
#   python3 034_GARVELIOMelveRelConfigurationCac/tools/gen_profiles.py
# Each file is what the studio saves (001 StorerExtend.StoreBin, 038 CompressModzip): a zip holding one <key>.bin of
# StoreFactory's records (header, the ProjectServiceNode, the root BusinessModel, as JSON).
import hashlib, json, os, struct, zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
OUT = os.path.join(os.path.dirname(HERE), 'Profiles')
PROJECT_KIND = 'SYDEVIK-20150326-QUALERA30-PROJECT'  # AppConsts.ProjectKind: the project record's key, the root's owner

# name, key, perspective (ProjectPerspective: 0 UML, 1 SysML), packages (name, id, parent or None for the root),
# item kind, items (name, id) in the last package, further items (owner, kind, name, id)
PROFILES = [
    ('UML_Standard_Profile', '5eb962ac-7a43-4831-a7d4-637933bd9e72', 0,
     [('PrimitiveTypes', '3c6c06e9-0642-4db6-bf91-90d78d8501d4', None)], 'c.PrimitiveType',
     [('Boolean', 'b14bd0d2-091a-a84e-5dab-f0c8735ce864'), ('Integer', 'f9739d2e-8103-52ef-ac5f-de7689090328'),
      ('Real', '8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2'), ('String', 'fcc69966-b119-4747-f3fe-bb0d74868068')], []),
    # the key is CustomizationExtend.SysMLLibraryId, the SysML library resource the pickers look for
    ('SysML_Profile', 'bc901283-8ccb-478f-9f47-e2717f93b7f2', 1,
     [('Libraries', 'ce0cf63e-256f-4a6a-995b-d0f3ac55e2c2', None),
      ('PrimitiveValueTypes', '0f3d4a8e-6b1c-4e7a-9d25-8c4f1a2b3e60', 'ce0cf63e-256f-4a6a-995b-d0f3ac55e2c2')], 'c.ValueType',
     [('Boolean', 'fe2432d6-8260-091a-1efa-f466da8450c2'), ('Integer', '4a3fac80-36b0-fa96-538a-c11c0d16562b'),
      ('Real', '5eca90b6-09a5-0d98-49fe-b11656942fe2'), ('String', 'b232c542-51dd-0319-d6c7-acaef07e9b71')],
     # VerdictKind in the library package, under the id a test case's return parameter is typed by (036 TestCaseCreation,
     # 056 TestcaseVerdict), which read its id only
     [('ce0cf63e-256f-4a6a-995b-d0f3ac55e2c2', 'c.Enumeration', 'VerdictKind', '65107d95-ed63-8cb0-b0ac-6b28bbfd8efb')]),
]


def record(type_name, key, value):
    """One StoreFactory record: type name (MD5 hex of the C# full name), key, Int64 length, JSON."""
    name = hashlib.md5(type_name.encode('utf-8')).hexdigest().upper().encode('utf-8')
    data = json.dumps(value, separators=(',', ':')).encode('utf-8')
    k = key.encode('utf-8')
    return bytes([len(name)]) + name + bytes([len(k)]) + k + struct.pack('<q', len(data)) + data


def item(id, owner, kind, name, sort):
    return {'Id': id, 'OwnerId': owner, 'SchemaId': kind, 'Value': name, 'SortIndex': sort, 'DataProperties': []}


def write(name, key, perspective, packages, kind, items, others):
    # As the studio keeps a project: one root BusinessModel (Id = the key) holding the packages and their items as
    # data items, each owned by its package (OwnerId), so the qualified names run UML_Standard_Profile::PrimitiveTypes::Real.
    data = [item(pid, parent or key, 'c.Package', pkg, n) for n, (pkg, pid, parent) in enumerate(packages, 1)]
    data += [item(iid, packages[-1][1], kind, iname, n) for n, (iname, iid) in enumerate(items, 1)]
    data += [item(iid, owner, okind, iname, n) for n, (owner, okind, iname, iid) in enumerate(others, 1)]
    root = {'Id': key, 'OwnerId': PROJECT_KIND, 'SchemaId': 'c.Model', 'Value': name, 'DataProperties': [],
            'DataModels': {d['Id']: d for d in data}, 'Relations': {}, 'MapModels': {}}
    service = {'Key': key, 'Kind': 'ProjectServiceNode', 'ProjectName': name, 'ProjectCaption': name,
               'ProjectPerspective': perspective, 'Version': '3.0', 'ProjectFiles': [key + '#'],
               'ReferFiles': []}
    header = {'Id': 'PROJECTK-INFO-Qualera-VER35-20220606', 'Version': '3.0',
              'Description': '这是示例公司MelveRel1.0产品V35的工程文件！', 'Author': 'www.vendor.example',
              'Number': 2}
    bin = record('MelveRel.AppFrame.Core.StoreFactory+SydevikFileHeader', header['Id'], header)
    bin += record('MelveRel.AppFrame.Interface.ProjectServiceNode', PROJECT_KIND, service)
    bin += record('MelveRel.AppFrame.Interface.BusinessModel', key, root)
    os.makedirs(OUT, exist_ok=True)
    with zipfile.ZipFile(os.path.join(OUT, name + '.garvelio'), 'w', zipfile.ZIP_DEFLATED) as z:
        z.writestr(zipfile.ZipInfo(key + '.bin', (2024, 1, 1, 0, 0, 0)), bin, zipfile.ZIP_DEFLATED)


for p in PROFILES:
    write(*p)
